using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Lacrosse.Tests
{
    public class SeasonPlayoffTests
    {
        // Local Game > Season Mode: Rovers, a four-team season (bracket of two) with Titans and two
        // teams drawn by the game, to the first week's fixtures.
        private static void StartFourTeamSeason(GameRun run)
        {
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
            run.StartFourTeamSeason();
        }

        // The regular season over: each team (in TeamsInComp order) won the given number of its
        // games and lost the rest; points and standings re-sorted as the post-game path does.
        // Returns the team names in standings order.
        private static string[] EndRegularSeason(int[] wins)
        {
            MenuManager mm = Game.MenuMan;
            int games = mm.CurrLeagueCompInfo.NumRegularSeasonGames;
            mm.CurrLeagueCompInfo.WeekNo = games;
            for (int i = 0; i < wins.Length; i++)
            {
                MenuManager.LeagueResultsInfo l = mm.LeagueStandings[i];
                l.HomeWins = wins[i];
                l.HomeLosses = games - wins[i];
                l.RegularSeasonPoints = l.Points();
                l.RegularSeasonGD = l.GoalDifference();
            }
            mm.CurrLeagueStandings.Clear();
            for (int i = 0; i < mm.TeamsInComp.Count; i++)
            {
                mm.CurrLeagueStandings.Add(mm.LeagueStandings[i]);
            }
            mm.CurrLeagueStandings.Sort(new MenuScreen.LeagueStandingComparer());
            mm.DoEastAndWestStandings();
            return mm.CurrLeagueStandings.Select(l => l.TeamDefinition.TeamName).ToArray();
        }

        private static string[] Bracket()
        {
            return Game.MenuMan.TeamsInCompPlayoffs[0].Select(t => t.TeamName).ToArray();
        }

        [Fact]
        public void TheTopTwoAreSeededAndALastPlacedTeamHasLost()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartFourTeamSeason(run);
                // Rovers top: the bracket is the top two, the user's team at home in the final.
                string[] order = run.Get(() => EndRegularSeason(new[] { 6, 3, 2, 1 }));
                run.Press("X");
                run.WaitFor("STANDINGS");
                run.Press("A");
                run.WaitFor("NATIONAL CHAMPIONSHIP");
                Assert.Contains("\nRovers\n" + order[1] + "\nProceed\n", run.Screen.Replace("\r", ""));
                Assert.Equal(new[] { "Rovers", order[1] }, run.Get(() => Bracket()));
                Assert.Equal(order[1], run.Get(() => Game.GameMan.AwayTeam.TeamDefinition.TeamName));

                // Back to the regular-season table (Y, X) with Rovers last of four: the bracket is
                // seeded again with the top two only and the season ends on the lost screen.
                order = run.Get(() => EndRegularSeason(new[] { 0, 5, 4, 3 }));
                Assert.Equal("Rovers", order[3]);
                run.Press("Y", "X");
                run.WaitFor("STANDINGS");
                // Last of its own conference's table, too.
                int last = run.Get(() => (Game.MenuMan.TeamsInComp[0].Eastern ? Game.MenuMan.EastLeagueStandings : Game.MenuMan.WestLeagueStandings).Count);
                Assert.Contains("\nRovers\n" + last + "\n0 - 6\n", run.Screen.Replace("\r", ""));
                run.Press("A");
                for (int i = 0; i < 100 && run.Screen.Contains("STANDINGS"); i++)
                {
                    run.Send("");
                }
                Assert.DoesNotContain("Proceed", run.Screen);
                Assert.True(run.Get(() => Game.MenuMan.CurrentScreen == Game.MenuMan.LeagueLostScreen));
                Assert.Equal(order.Take(2).ToArray(), run.Get(() => Bracket()));
                run.Press("A");
                run.WaitFor("exit game");
            }
        }

        [Fact]
        public void WinningTheFinalShowsTheWonScreenAndSavesTheSeason()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartFourTeamSeason(run);
                run.Get(() => EndRegularSeason(new[] { 6, 3, 2, 1 }));
                run.Press("X");
                run.WaitFor("STANDINGS");
                run.Press("A");
                run.WaitFor("NATIONAL CHAMPIONSHIP");
                run.Press("A");
                run.WaitFor("Not Signed In");
                run.Press("DPadLeft", "A");
                run.WaitFor("Helmet 1");
                run.Press("A");
                run.WaitFor("Ball");
                run.Press("A");
                run.WaitFor("15:00");
                // Each quarter's clock, once in play after the stats, is moved to its last tenth of a
                // second; Rovers lead the last.
                for (int i = 0; i < 20000 && run.Get(() => Game.GameMan.GameState) != GameManager.eGameState.FullTime; i++)
                {
                    run.Get(() => EndQuarterSoon());
                    run.Send(i % 20 == 0 ? "A" : "wait 10");
                }
                run.WaitFor("Proceed", 300);
                run.Press("A");
                run.WaitFor("STAR PLAYERS", 300);
                run.Press("A", "A", "A");
                run.Until(() => Game.MenuMan.CurrentScreen == Game.MenuMan.LeagueWonScreen, 100);
                string saved = File.ReadAllText(Directory.GetFiles(run.Saves, "LeagueProgress0.dat", SearchOption.AllDirectories).Single());
                Assert.Contains("<WeekNo>" + run.Get(() => Game.MenuMan.CurrLeagueCompInfo.WeekNo) + "</WeekNo>", saved);
                run.Press("A");
                run.WaitFor("exit game");
            }
        }

        private static bool EndQuarterSoon()
        {
            GameManager gm = Game.GameMan;
            if (gm.GameState == GameManager.eGameState.InPlay && !Game.OSDRend.IsStatDisplayActive())
            {
                gm.GameClockMS = Math.Max(gm.GameClockMS, gm.mQuarterLength * (gm.QuartersPlayed + 1) * 1000.0 - 100.0);
                if (gm.QuartersPlayed == 3)
                {
                    gm.HomeTeam.TeamScore = gm.AwayTeam.TeamScore + 1;
                    gm.HomeTeam.UpdateScoreStrings();
                }
            }
            return true;
        }
    }
}
