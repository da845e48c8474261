using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Lacrosse.Tests
{
    public class SeasonWeekTests
    {
        // Options: Quarter Length to its shortest, then Local Game > Season Mode: Rovers, a four-team
        // season with Titans and two teams drawn by the game, to the first week's fixtures.
        private static void StartShortFourTeamSeason(GameRun run)
        {
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
            run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
            run.WaitFor("OPTIONS MENU");
            run.Press("DPadDown", "DPadDown", "DPadLeft", "B");
            run.WaitFor("exit game");
            run.StartFourTeamSeason();
        }

        // Each fixture of the week as the results screen shows it: home name, "h-a", away name.
        private static string[] WeekFixtures()
        {
            List<TeamDef> teams = Game.MenuMan.TeamsInComp;
            return Game.MenuMan.CompResults.Select(c => teams[c.HomeTeamIndex].TeamName + "\n" + c.HomeScore + "-" + c.AwayScore + "\n" + teams[c.AwayTeamIndex].TeamName).ToArray();
        }

        // Each team after the week: "name|eastern|points|goal difference|wins - losses".
        private static string[] TeamRows()
        {
            return Game.MenuMan.LeagueStandings.Select(l => l.TeamDefinition.TeamName + "|" + l.TeamDefinition.Eastern + "|"
                + (2 * (l.HomeWins + l.AwayWins) + l.HomeDraws + l.AwayDraws) + "|"
                + (l.HomeGoalsFor + l.AwayGoalsFor - l.HomeGoalsAgainst - l.AwayGoalsAgainst) + "|"
                + (l.HomeWins + l.AwayWins) + " - " + (l.HomeLosses + l.AwayLosses)).ToArray();
        }

        [Fact]
        public void AWeekIsPlayedScoredTabledAndSaved()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartShortFourTeamSeason(run);
                // Week 1: the user's Rovers are at home; pad one joins the home side.
                run.Press("A");
                run.WaitFor("Show Post Season");
                run.Press("A");
                run.WaitFor("Not Signed In");
                run.Press("DPadLeft", "A");
                run.WaitFor("Helmet 1");
                run.Press("A");
                run.WaitFor("Ball");
                run.Press("A");
                run.WaitFor("15:00");
                Assert.Equal("Rovers", run.Get(() => Game.GameMan.HomeTeam.TeamDefinition.TeamName));
                run.PlayToFullTime();
                int home = run.Get(() => Game.GameMan.HomeTeam.TeamScore);
                int away = run.Get(() => Game.GameMan.AwayTeam.TeamScore);

                run.WaitFor("Proceed", 300);
                run.Press("A");
                run.WaitFor("STAR PLAYERS", 300);
                run.Press("A");
                run.WaitFor("TEAM STATS");
                run.Press("A");
                run.WaitFor("USER STATS");
                run.Press("A");
                run.WaitFor("WEEK RESULTS");
                string results = run.Screen.Replace("\r", "");
                string[] fixtures = run.Get(() => WeekFixtures());
                Assert.Equal(2, fixtures.Length);
                Assert.StartsWith("Rovers\n" + home + "-" + away + "\n", fixtures[0]);
                foreach (string f in fixtures)
                {
                    Assert.Contains("\n" + f + "\n", results);
                }
                // The other fixture was generated: at most 6 goals plus 2 per star of each side.
                string other = run.Get(() => Game.MenuMan.CompResults[1].HomeScore <= 6 + 2 * Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[1].HomeTeamIndex].StarRating
                    && Game.MenuMan.CompResults[1].AwayScore <= 6 + 2 * Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[1].AwayTeamIndex].StarRating ? "ok" : "out of range");
                Assert.Equal("ok", other);

                run.Press("A");
                run.WaitFor("STANDINGS");
                // Eastern teams first, then western; each by points, then goal difference, then name.
                string[][] rows = run.Get(() => TeamRows()).Select(r => r.Split('|')).ToArray();
                string[][] sorted = rows.OrderBy(r => r[1] == "True" ? 0 : 1).ThenByDescending(r => int.Parse(r[2]))
                    .ThenByDescending(r => int.Parse(r[3])).ThenBy(r => r[0], StringComparer.CurrentCulture).ToArray();
                string expected = "";
                int rank = 0;
                for (int i = 0; i < sorted.Length; i++)
                {
                    rank = i > 0 && sorted[i][1] == sorted[i - 1][1] ? rank + 1 : 1;
                    expected += sorted[i][0] + "\n" + rank + "\n" + sorted[i][4] + "\n";
                }
                Assert.Contains("\n" + expected + "Proceed", run.Screen.Replace("\r", ""));
                Assert.Equal(home > away ? "1 - 0" : home < away ? "0 - 1" : "0 - 0", rows.Single(r => r[0] == "Rovers")[4]);

                // Next round: week 2's fixtures, the user's team away; the season saved at week 1.
                run.Press("A");
                run.WaitFor("WEEK 2");
                Assert.Equal(1, run.Get(() => Game.MenuMan.CurrLeagueCompInfo.WeekNo));
                Assert.Equal(0, run.Get(() => Game.MenuMan.CompResults[0].AwayTeamIndex));
                string[] next = run.Get(() => WeekFixtures()).Select(f => f.Split('\n')[0] + "\n@\n" + f.Split('\n')[2]).ToArray();
                foreach (string f in next)
                {
                    Assert.Contains("\n" + f + "\n", run.Screen.Replace("\r", ""));
                }
                string saved = File.ReadAllText(Directory.GetFiles(run.Saves, "LeagueProgress0.dat", SearchOption.AllDirectories).Single());
                Assert.Contains("<WeekNo>1</WeekNo>", saved);
            }
        }
    }
}
