using System.IO;
using Xunit;

namespace Lacrosse.Tests
{
    public class TrainingStatsUpgradeTests
    {
        private static void ToMainMenu(GameRun run)
        {
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
        }

        // Main menu > Local Game > Training > the drill at index, a side for pad one, then the
        // equipment and controller screens' Proceed.
        private static void StartDrill(GameRun run, int drill, string side)
        {
            ToMainMenu(run);
            run.Press("A");
            run.WaitFor("training");
            run.Press("DPadDown", "DPadDown", "A");
            run.WaitFor("braveheart");
            for (int i = 0; i < drill; i++)
            {
                run.Press("DPadDown");
            }
            run.Press("A");
            run.WaitFor("Proceed");
            run.Press(side);
            run.Press("A");
            run.WaitFor("Helmet 1");
            run.Press("A");
            run.WaitFor("CONTROLS");
            run.Press("A");
            for (int i = 0; i < 100; i++)
            {
                run.Send("");
            }
        }

        [Fact]
        public void PassingGameStartsWithItsPassCountAndClockOnScreen()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartDrill(run, 0, "DPadRight");
                Assert.Equal("PassingGame 0 60", run.Get(() => Game.GameMan.GameType + " " + Game.GameMan.NumPassGamePassesMade + " " + Game.GameMan.TimeRemaining));
                Assert.Contains("60.00\n0", run.Screen.Replace("\r", ""));
            }
        }

        [Fact]
        public void ShootingFreePracticeStartsWithScoresAndShotClockOnScreen()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartDrill(run, 1, "DPadRight");
                Assert.Equal("ShootingTraining 0 0", run.Get(() => Game.GameMan.GameType + " " + Game.GameMan.HomeTeam.TeamScore + " " + Game.GameMan.AwayTeam.TeamScore));
                Assert.Contains("0\n0\n15:00\n 1ST\n30.00", run.Screen.Replace("\r", ""));
            }
        }

        [Fact]
        public void BraveheartStartsOneOnOneWithScoresOnScreen()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartDrill(run, 2, "DPadLeft");
                Assert.Equal("OneOnOneTraining 2 2", run.Get(() => Game.GameMan.GameType + " " + Game.GameMan.HomeTeam.mPlayers.Count + " " + Game.GameMan.AwayTeam.mPlayers.Count));
                Assert.Contains("0\n0\n15:00\n 1ST", run.Screen.Replace("\r", ""));
            }
        }

        // What the game does at the end of a match: the match's stats are added to the career
        // stats of pad one's gamer and saved.
        private static void EarnAndSave(GameRun run)
        {
            run.Get(() =>
            {
                Game.GameMan.Controllers[0].ContStats.NumGoalsScored = 3;
                Game.GameMan.Controllers[0].ContStats.Money = 1500;
                Game.GameMan.SaveStats();
                Game.GameMan.Controllers[0].ContStats.Reset();
                return 0;
            });
        }

        [Fact]
        public void CareerStatsShowSavedStatsAndClearStatsEmptiesThem()
        {
            using (GameRun run = GameRun.Start(true))
            {
                ToMainMenu(run);
                EarnAndSave(run);
                Assert.Single(Directory.GetFiles(run.Saves, "*.Stats", SearchOption.AllDirectories));
                run.Press("DPadDown", "DPadDown", "A");
                run.WaitFor("CAREER STATS");
                Assert.Contains("0/0/0\n3\n", run.Screen.Replace("\r", ""));
                run.Press("Y");
                run.WaitFor("Are you sure you wish to clear your stats?");
                run.Press("A");
                run.WaitFor("Reset Stats");
                for (int i = 0; i < 10; i++)
                {
                    run.Send("");
                }
                Assert.Empty(Directory.GetFiles(run.Saves, "*.Stats", SearchOption.AllDirectories));
                Assert.Equal(0, run.Get(() => Game.GameMan.Controllers[0].LifeStats.NumGoalsScored + Game.GameMan.Controllers[0].LifeStats.Money));
                Assert.Contains("0/0/0\n0\n", run.Screen.Replace("\r", ""));
            }
        }

        [Fact]
        public void EquipmentScreenListsUpgradesAndABuysOneWithEnoughMoney()
        {
            using (GameRun run = GameRun.Start(true))
            {
                ToMainMenu(run);
                EarnAndSave(run);
                run.Press("DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("EQUIPMENT");
                Assert.Contains("Helmet 1\nOwned\nHelmet 2\n$1000\nHelmet 3\n$1250", run.Screen.Replace("\r", ""));
                run.Press("DPadDown", "A");
                run.WaitFor("Helmet 2\nOwned");
                Assert.Equal(500, run.Get(() => Game.GameMan.Controllers[0].LifeStats.Money));
            }
        }

        [Fact]
        public void BuyingAnUpgradeWithoutEnoughMoneyIsRefused()
        {
            using (GameRun run = GameRun.Start(true))
            {
                ToMainMenu(run);
                run.Press("DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("EQUIPMENT");
                run.Press("DPadDown", "A");
                for (int i = 0; i < 10; i++)
                {
                    run.Send("");
                }
                Assert.Contains("Helmet 2\n$1000", run.Screen.Replace("\r", ""));
                Assert.Equal(0, run.Get(() => Game.GameMan.Controllers[0].LifeStats.Money));
            }
        }
    }
}
