/*
 * Plays a shortened friendly to full time and compares the post-game screens with the scores and
 * stats read inside the game. A second test checks that the match is written to the saves folder
 * and read back by a new run. StartShortFriendly first lowers Quarter Length in Options, so
 * PlayToFullTime needs fewer steps. Screens are compared after removing "\r", so that expected
 * lines can be joined with "\n" alone.
 */
using System;
using System.IO;
using Xunit;

namespace Lacrosse.Tests
{
    public class MatchResultTests
    {
        // Options: Quarter Length down to its shortest (60), back to the main menu, then Local
        // Game > Play Friendly with pad one on the home side, through equipment to the face-off.
        private static void StartShortFriendly(GameRun run)
        {
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
            // Four DPadDown presses and then A open the options menu from the top item of the main
            // menu.
            run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
            run.WaitFor("OPTIONS MENU");
            // Two DPadDown presses reach the third setting, one DPadLeft lowers it, and B returns
            // to the main menu. The assertion that follows reads the value inside the game rather
            // than from the screen.
            run.Press("DPadDown", "DPadDown", "DPadLeft", "B");
            run.WaitFor("exit game");
            Assert.Equal(60, run.Get(() => Game.GameSettings.QuarterLength));
            run.PlayFriendly();
        }

        // "W", "L" or "D" for a side's result.
        private static string Result(int ours, int theirs)
        {
            // For example, 3 and 1 give "W", 1 and 3 give "L", and 2 and 2 give "D".
            return ours > theirs ? "W" : ours < theirs ? "L" : "D";
        }

        [Fact]
        public void AFriendlyPlayedToFullTimeHasGoalsAndShowsThePostGameScreens()
        {
            using (GameRun run = GameRun.Start(false))
            {
                StartShortFriendly(run);
                run.PlayToFullTime();
                int home = run.Get(() => Game.GameMan.HomeTeam.TeamScore);
                int away = run.Get(() => Game.GameMan.AwayTeam.TeamScore);
                int homeShots = run.Get(() => Game.GameMan.HomeTeam.TeamStats.NumShots);
                int awayShots = run.Get(() => Game.GameMan.AwayTeam.TeamStats.NumShots);
                Assert.True(home + away > 0);
                // The full-time panel shows the score on some frames only.
                string panel = home + "\n" + away + "\n";
                // The loop runs up to 300 empty steps. It stops on the first frame that shows both
                // "Proceed" and the score panel, because the panel is not drawn on every frame.
                for (int i = 0; i < 300 && !(run.Screen.Contains("Proceed") && run.Screen.Replace("\r", "").Contains(panel)); i++)
                {
                    run.Send("");
                }
                Assert.Contains(panel, run.Screen.Replace("\r", ""));

                run.Press("A");
                run.WaitFor("STAR PLAYERS", 300);
                // A "G.A.: " line must exist for each side's score, away and home, each ending its
                // line.
                Assert.Contains("G.A.: " + away + "\n", run.Screen.Replace("\r", ""));
                Assert.Contains("G.A.: " + home + "\n", run.Screen.Replace("\r", ""));
                // A trial game asks to buy the full game after the star players screen, and B
                // declines before the stats screens.
                run.WaitFor("Buy the full game now?");
                run.Press("B");

                run.Press("A");
                run.WaitFor("TEAM STATS");
                string team = run.Screen.Replace("\r", "");
                // Each side's result letter is followed by its score on the next line. For
                // example, 3 to 1 must show "W\n3\n" and "L\n1\n".
                Assert.Contains(Result(home, away) + "\n" + home + "\n", team);
                Assert.Contains(Result(away, home) + "\n" + away + "\n", team);
                // Each shot count must appear as a whole line somewhere after the start of the
                // screen.
                Assert.True(team.IndexOf("\n" + homeShots + "\n") > 0 && team.IndexOf("\n" + awayShots + "\n") > 0);

                run.Press("A");
                run.WaitFor("USER STATS");
                Assert.Contains(Result(home, away) + "  ($", run.Screen);
                int goals = run.Get(() => Game.GameMan.Controllers[0].ContStats.NumGoalsScored);
                // Pad one's goals come from its controller stats and are followed by "  ($" on the
                // user stats line.
                Assert.Contains("\n" + goals + "  ($", run.Screen.Replace("\r", ""));
            }
        }

        [Fact]
        public void TheGamersCareerStatsGrowAfterAMatch()
        {
            string saves;
            int home, away;
            // Start(true) clears trial mode in the game's domain, so this run does not stop at the
            // purchase prompt.
            using (GameRun run = GameRun.Start(true))
            {
                saves = run.Saves;
                StartShortFriendly(run);
                run.PlayToFullTime();
                home = run.Get(() => Game.GameMan.HomeTeam.TeamScore);
                away = run.Get(() => Game.GameMan.AwayTeam.TeamScore);
                run.WaitFor("Proceed", 300);
                run.Press("A");
                run.WaitFor("STAR PLAYERS", 300);
            }
            // The same saves folder is passed in, so this fresh domain starts from whatever the
            // first run wrote there before it was disposed.
            using (GameRun run = GameRun.Start(true, saves))
            {
                run.WaitFor("start");
                run.Press("Start");
                run.WaitFor("exit game");
                run.Press("DPadDown", "DPadDown", "A");
                run.WaitFor("CAREER STATS");
                // The expected record reads wins/losses/draws. For example, a home win shows
                // "1/0/0".
                string wld = home > away ? "1/0/0" : home < away ? "0/1/0" : "0/0/1";
                Assert.Contains(wld + "\n", run.Screen.Replace("\r", ""));
                Assert.Equal(1, run.Get(() => Game.GameMan.Controllers[0].LifeStats.NumWins + Game.GameMan.Controllers[0].LifeStats.NumLosses));
            }
        }
    }
}
