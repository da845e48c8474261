/*
 * Runs the three training drills (passing game, shooting practice, Braveheart face-off), then the
 * career stats and equipment screens, through GameRun, checking state read from Game.GameMan and
 * text on screen. StartDrill takes pad one from the title screen into a chosen drill on a chosen
 * side. WinFaceOff then gets the ball to pad one's player. StickToTarget turns positions into a
 * stick direction for passing. EarnAndSave writes goals and money straight into pad one's stats
 * and saves them, so the stats and equipment screens have something to show and spend. Each test
 * starts its own run and save folder.
 */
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
            // Two downs and A open the third Local Game item; the drill list that follows shows
            // "braveheart". Drill index 0 is the passing game, 1 shooting and 2 Braveheart, as the
            // tests' GameType asserts show.
            run.Press("DPadDown", "DPadDown", "A");
            run.WaitFor("braveheart");
            for (int i = 0; i < drill; i++)
            {
                run.Press("DPadDown");
            }
            run.Press("A");
            run.WaitFor("Proceed");
            // The tests that pass DPadRight then read pad one's results from AwayTeam, and those
            // that pass DPadLeft compare pad one with HomeTeam, so the direction picks pad one's
            // side.
            run.Press(side);
            run.Press("A");
            run.WaitFor("Helmet 1");
            run.Press("A");
            run.WaitFor("CONTROLS");
            run.Press("A");
            // A hundred empty steps let the drill get under way before any test reads its state.
            for (int i = 0; i < 100; i++)
            {
                run.Send("");
            }
        }

        // Waits for the face-off whistle, then presses A until pad one's taker has won the draw.
        private static void WinFaceOff(GameRun run)
        {
            // Waits up to 2000 steps for the whistle, then presses A at most 60 times while the
            // state is still FaceOff. The asserts require play to have started with the ball held
            // by a player whose mPlayerControlled is 0.
            for (int i = 0; i < 2000 && !run.Get(() => Game.GameMan.mOfficials.WhistledForFaceOff); i++)
            {
                run.Send("");
            }
            for (int i = 0; i < 60 && run.Get(() => Game.GameMan.GameState) == GameManager.eGameState.FaceOff; i++)
            {
                run.Press("A");
            }
            Assert.Equal(GameManager.eGameState.InPlay, run.Get(() => Game.GameMan.GameState));
            Assert.Equal(0, run.Get(() => Game.GameMan.MatchBall.mHeldBy.mPlayerControlled));
        }

        // The left stick push (one of eight) nearest the way from the ball carrier to the
        // passing game's current target.
        private static string StickToTarget()
        {
            // The passing target is looked up on AwayTeam, pad one's side when the drill is
            // started with DPadRight.
            Player from = Game.GameMan.MatchBall.mHeldBy;
            Player to = Game.GameMan.AwayTeam.mPlayers.Find(p => p.mNextPassGamePassTarget);
            Microsoft.Xna.Framework.Vector3 d = to.GetPos() - from.GetPos();
            // Atan2 gives the angle from the carrier to the target, and dividing by 45 degrees and
            // rounding gives the nearest of eight sectors. A positive world Y maps to stick up.
            // Example: d = (1, -1) gives -π/4, so k = -1, and (k + 8) % 8 = 7 picks right plus
            // down. Both π and -π land on index 4, left.
            int k = (int)System.Math.Round(System.Math.Atan2(d.Y, d.X) / (System.Math.PI / 4));
            string[] sticks = { "LeftThumbstickRight", "LeftThumbstickRight LeftThumbstickUp", "LeftThumbstickUp",
                "LeftThumbstickLeft LeftThumbstickUp", "LeftThumbstickLeft", "LeftThumbstickLeft LeftThumbstickDown",
                "LeftThumbstickDown", "LeftThumbstickRight LeftThumbstickDown" };
            return sticks[(k + 8) % 8];
        }

        [Fact]
        public void PassingGameCountsPassesToTheTargetAndItsClockRunsDown()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartDrill(run, 0, "DPadRight");
                // The drill starts with no passes and 60 seconds left, shown on screen as "60.00"
                // above "0".
                Assert.Equal("PassingGame 0 60", run.Get(() => Game.GameMan.GameType + " " + Game.GameMan.NumPassGamePassesMade + " " + Game.GameMan.TimeRemaining));
                Assert.Contains("60.00\n0", run.Screen.Replace("\r", ""));
                WinFaceOff(run);
                // RightTrigger held (pass bit 32768) with the stick toward the target, then let go.
                for (int tries = 0; tries < 6 && run.Get(() => Game.GameMan.NumPassGamePassesMade) == 0; tries++)
                {
                    // The direction is worked out again on each try because players move. Up to
                    // six tries are made, and they stop once a pass counts. Two steps hold the
                    // trigger, one releases it, and forty empty steps give the ball time to
                    // arrive.
                    string stick = run.Get(() => StickToTarget());
                    run.Send(stick + " RightTrigger");
                    run.Send(stick + " RightTrigger");
                    run.Send(stick);
                    for (int i = 0; i < 40; i++)
                    {
                        run.Send("");
                    }
                }
                // Exactly one pass must be counted. It must also appear in the team's completed
                // passes, while the drill clock has dropped below 60.
                Assert.Equal(1, run.Get(() => Game.GameMan.NumPassGamePassesMade));
                Assert.True(run.Get(() => Game.GameMan.AwayTeam.TeamStats.NumPassesCompleted) >= 1);
                Assert.True(run.Get(() => Game.GameMan.TimeRemaining) < 60.0);
                run.Send("");
                // Matches a time from 50.00 to 59.99 followed by a count of 1, showing that the
                // on-screen clock and counter both updated.
                Assert.Matches("\n5\\d\\.\\d\\d\n1", run.Screen.Replace("\r", ""));
            }
        }

        [Fact]
        public void ShootingFreePracticeCountsAShotTowardGoal()
        {
            using (GameRun run = GameRun.Start(true))
            {
                // Pad one is on the away side, so the shot is read from AwayTeam stats below.
                StartDrill(run, 1, "DPadRight");
                Assert.Equal("ShootingTraining 0 0", run.Get(() => Game.GameMan.GameType + " " + Game.GameMan.HomeTeam.TeamScore + " " + Game.GameMan.AwayTeam.TeamScore));
                Assert.Contains("0\n0\n15:00\n 1ST\n30.00", run.Screen.Replace("\r", ""));
                WinFaceOff(run);
                // Run up into range (25 from goal in the drill), then the right stick toward goal.
                for (int i = 0; i < 25; i++)
                {
                    // Twenty-five up pushes carry the player toward goal, then eight right-stick
                    // pushes shoot.
                    run.Send("LeftThumbstickUp");
                }
                for (int i = 0; i < 8; i++)
                {
                    run.Send("RightThumbstickUp");
                }
                // Waits at most 30 steps for the shot to be counted.
                for (int i = 0; i < 30 && run.Get(() => Game.GameMan.AwayTeam.TeamStats.NumShots) == 0; i++)
                {
                    run.Send("");
                }
                Assert.Equal(1, run.Get(() => Game.GameMan.AwayTeam.TeamStats.NumShots));
                // The shot must be credited both to the team and to pad one's controller stats,
                // with the ball back in its normal state.
                Assert.Equal(1, run.Get(() => Game.GameMan.Controllers[0].ContStats.NumShots));
                Assert.Equal(Ball.BallStates.BallStateNormal, run.Get(() => Game.GameMan.MatchBall.mState));
            }
        }

        [Fact]
        public void BraveheartFaceOffWonByPressesStartsTheOneOnOneClock()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartDrill(run, 2, "DPadLeft");
                // Braveheart puts two players on each side.
                Assert.Equal("OneOnOneTraining 2 2", run.Get(() => Game.GameMan.GameType + " " + Game.GameMan.HomeTeam.mPlayers.Count + " " + Game.GameMan.AwayTeam.mPlayers.Count));
                Assert.Contains("0\n0\n15:00\n 1ST", run.Screen.Replace("\r", ""));
                // Braveheart's draw needs 1 to 29 presses against the computer's timing, so either
                // side may win it; it is counted once, for pad one too when pad one wins.
                for (int i = 0; i < 2000 && !run.Get(() => Game.GameMan.mOfficials.WhistledForFaceOff); i++)
                {
                    run.Send("");
                }
                // Who wins the draw varies, so the asserts check only the totals, one won and one
                // lost. Pad one's wins must equal the home side's, since DPadLeft put pad one on
                // home; that holds whether the count is 0 or 1.
                for (int i = 0; i < 60 && run.Get(() => Game.GameMan.GameState) == GameManager.eGameState.FaceOff; i++)
                {
                    run.Press("A");
                }
                Assert.Equal("1 1", run.Get(() => (Game.GameMan.HomeTeam.TeamStats.NumFaceOffsWon + Game.GameMan.AwayTeam.TeamStats.NumFaceOffsWon) + " " + (Game.GameMan.HomeTeam.TeamStats.NumFaceOffsLost + Game.GameMan.AwayTeam.TeamStats.NumFaceOffsLost)));
                Assert.Equal(run.Get(() => Game.GameMan.HomeTeam.TeamStats.NumFaceOffsWon), run.Get(() => Game.GameMan.Controllers[0].ContStats.NumFaceOffsWon));
                // The game clock must advance within ten steps after the face-off.
                double clock = run.Get(() => Game.GameMan.GameClockMS);
                for (int i = 0; i < 10; i++)
                {
                    run.Send("");
                }
                Assert.True(run.Get(() => Game.GameMan.GameClockMS) > clock);
            }
        }

        [Fact]
        public void BraveheartPressBeforeTheWhistleJumpsTheFaceOffAndGivesTheBallAway()
        {
            using (GameRun run = GameRun.Start(true))
            {
                StartDrill(run, 2, "DPadLeft");
                // Both takers crouched: the officials call them down; A before the whistle jumps it.
                for (int i = 0; i < 2000 && !run.Get(() => Game.GameMan.mOfficials.ReadyForFaceoff()); i++)
                {
                    run.Send("");
                }
                // One more step after both takers are ready, with the whistle still not blown, so
                // the A press below comes before it.
                run.Send("");
                Assert.False(run.Get(() => Game.GameMan.mOfficials.WhistledForFaceOff));
                run.Press("A");
                Assert.True(run.Get(() => Game.GameMan.mOfficials.FaceOffJumped));
                // A jumped face-off gives an away throw: home records a face-off lost, away one
                // won, and play waits in DelayBeforeSetPiece.
                Assert.Equal(GameManager.eGameState.AwayThrow, run.Get(() => Game.GameMan.mSetPiece));
                Assert.Equal(1, run.Get(() => Game.GameMan.HomeTeam.TeamStats.NumFaceOffsLost));
                Assert.Equal(1, run.Get(() => Game.GameMan.AwayTeam.TeamStats.NumFaceOffsWon));
                Assert.Equal(GameManager.eGameState.DelayBeforeSetPiece, run.Get(() => Game.GameMan.GameState));
                // After the referee's delay the away side throws in and play goes on from it.
                for (int i = 0; i < 300 && run.Get(() => Game.GameMan.GameState) != GameManager.eGameState.InPlay; i++)
                {
                    // Waits up to 300 steps for play to resume; the last holder not being home
                    // shows the away side took the throw.
                    run.Send("");
                }
                Assert.False(run.Get(() => Game.GameMan.MatchBall.LastHeldBy.mHome));
            }
        }

        // What the game does at the end of a match: the match's stats are added to the career
        // stats of pad one's gamer and saved.
        private static void EarnAndSave(GameRun run)
        {
            // Runs inside Get, and returns 0 only because Get needs a value. It sets 3 goals and
            // 1500 money in pad one's match stats and calls SaveStats. Reset then clears the match
            // stats, so only the career stats keep the figures.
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
                // Exactly one .Stats file must exist in the save folder after the save.
                Assert.Single(Directory.GetFiles(run.Saves, "*.Stats", SearchOption.AllDirectories));
                // Two downs and A open the third main menu item, which leads to the career stats
                // screen; the 3 saved goals must appear there.
                run.Press("DPadDown", "DPadDown", "A");
                run.WaitFor("CAREER STATS");
                Assert.Contains("0/0/0\n3\n", run.Screen.Replace("\r", ""));
                // Y asks whether to clear the stats, A confirms, and ten steps let it finish. The
                // .Stats file must be gone, career goals and money must be zero, and the screen
                // must show 0.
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
                // Three downs and A open the fourth main menu item, the equipment screen. Helmet 1
                // is owned, and Helmet 2 costs $1000 against the 1500 earned.
                run.Press("DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("EQUIPMENT");
                Assert.Contains("Helmet 1\nOwned\nHelmet 2\n$1000\nHelmet 3\n$1250", run.Screen.Replace("\r", ""));
                run.Press("DPadDown", "A");
                run.WaitFor("Helmet 2\nOwned");
                // Buying Helmet 2 for 1000 out of 1500 leaves 500.
                Assert.Equal(500, run.Get(() => Game.GameMan.Controllers[0].LifeStats.Money));
            }
        }

        [Fact]
        public void BuyingAnUpgradeWithoutEnoughMoneyIsRefused()
        {
            using (GameRun run = GameRun.Start(true))
            {
                ToMainMenu(run);
                // No EarnAndSave here, so money is 0; after A and ten steps, Helmet 2 must still
                // show its price and money must stay 0.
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
