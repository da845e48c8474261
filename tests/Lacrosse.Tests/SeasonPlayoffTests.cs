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
    }
}
