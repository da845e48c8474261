/*
 * Drives the menus with pad presses to start a four-team season as Rovers, then checks the
 * competition sizes the game builds. One test starts the season and checks that a single league
 * progress file is in the saves folder. It then starts a second run on that folder and resumes at
 * week one with the same teams. The other test presses for more opponents than the season allows.
 */
using System.IO;
using Xunit;

namespace Lacrosse.Tests
{
    public class SeasonTests
    {
        // Main menu -> Local Game -> Season Mode.
        private static void OpenSeasonMode(GameRun run)
        {
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
            run.Press("A");
            run.WaitFor("season mode");
            run.Press("DPadDown", "A");
        }

        // Choose Your Team (the first, Rovers) -> Season Options: Num Teams down to 4 -> Proceed.
        private static void ChooseTeamAndFourTeamSeason(GameRun run)
        {
            run.WaitFor("CHOOSE YOUR TEAM");
            run.Press("A");
            run.WaitFor("SEASON OPTIONS");
            // Five presses left step Num Teams down to 4; the three DPadDown presses then move to
            // Proceed before A.
            run.Press("DPadLeft", "DPadLeft", "DPadLeft", "DPadLeft", "DPadLeft");
            run.Press("DPadDown", "DPadDown", "DPadDown", "A");
            run.WaitFor("CHOOSE OPPOSITION");
        }

        [Fact]
        public void NewSeasonIsSavedAndContinuedAfterARestart()
        {
            string saves;
            using (GameRun run = GameRun.Start(true))
            {
                saves = run.Saves;
                OpenSeasonMode(run);
                ChooseTeamAndFourTeamSeason(run);
                // Titans as the chosen opponent, the rest drawn by the game.
                run.Press("DPadDown", "A", "Start");
                run.WaitFor("WEEK 1");
                Assert.Contains("Titans", run.Screen);
                Assert.Equal(4, run.Get(() => Game.MenuMan.TeamsInComp.Count));
                Assert.Equal(6, run.Get(() => Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames));
                Assert.Equal(2, run.Get(() => Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket));
                Assert.Single(Directory.GetFiles(saves, "LeagueProgress0.dat", SearchOption.AllDirectories));
            }
            // Passing the first run's saves folder lets this run load the progress written above
            // instead of starting fresh.
            using (GameRun run = GameRun.Start(true, saves))
            {
                OpenSeasonMode(run);
                run.WaitFor("week 1/6 playing as rovers");
                run.Press("A");
                run.WaitFor("WEEK 1");
                Assert.Contains("Titans", run.Screen);
                Assert.Equal(4, run.Get(() => Game.MenuMan.TeamsInComp.Count));
            }
        }

        [Fact]
        public void OppositionStopsAtTheNumberOfTeamsChosen()
        {
            using (GameRun run = GameRun.Start(true))
            {
                OpenSeasonMode(run);
                ChooseTeamAndFourTeamSeason(run);
                // Five picks ask for more opponents than the three a four-team season has room
                // for; the team count still ends at four.
                for (int i = 0; i < 5; i++)
                {
                    run.Press("DPadDown", "A");
                }
                Assert.Equal(4, run.Get(() => Game.MenuMan.TeamsInComp.Count));
            }
        }
    }
}
