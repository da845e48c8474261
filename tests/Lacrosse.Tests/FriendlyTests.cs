/*
 * Drives the game through its menus from a test and checks the first moments of a friendly match,
 * the in-game menu, and two team-select messages. Each test starts a fresh trial game with
 * GameRun.Start(false) and disposes it at the end of its using block. OpenTeamSelect and
 * StartMatch chain the menu steps: each Press sends a button line and then an empty line to
 * release it, and each WaitFor feeds empty steps until the latest frame shows the text. The
 * lambdas passed to run.Get run inside the game's own domain, so Game.GameMan there is the running
 * match.
 */
using Xunit;

namespace Lacrosse.Tests
{
    public class FriendlyTests
    {
        // Main menu -> Local Game -> Play Friendly -> team select.
        private static void OpenTeamSelect(GameRun run)
        {
            // "start" is looked for first because the game only reaches the main menu after Start
            // is pressed on that screen.
            run.WaitFor("start");
            run.Press("Start");
            run.WaitFor("exit game");
            run.Press("A");
            run.WaitFor("play friendly");
            run.Press("A");
            run.WaitFor("Not Signed In");
        }

        // Pad one takes the home side, then team select, equipment and controls are passed.
        private static void StartMatch(GameRun run)
        {
            OpenTeamSelect(run);
            // DPadLeft moves pad one onto the home side; without it no side has a controller,
            // which is the case that NoPadOnASide checks.
            run.Press("DPadLeft");
            run.WaitFor("Change Team");
            run.Press("A");
            run.WaitFor("Helmet 1");
            run.Press("A");
            run.WaitFor("Ball");
            run.Press("A");
            // "15:00" is the full match clock, so the match screen is up but play may not have
            // begun.
            run.WaitFor("15:00");
        }

        [Fact]
        public void FriendlyReachesTheFirstFaceOffWonAndTheClockRuns()
        {
            using (GameRun run = GameRun.Start(false))
            {
                StartMatch(run);
                // Until calls Sync and then reads the state before every step, for at most 3000
                // steps. The sum across both teams becomes 1 only when exactly one face-off has
                // been decided, whichever side won it.
                run.Until(() => Game.GameMan.HomeTeam.TeamStats.NumFaceOffsWon + Game.GameMan.AwayTeam.TeamStats.NumFaceOffsWon == 1, 3000);
                Assert.NotEqual(GameManager.eGameState.FaceOff, run.Get(() => Game.GameMan.GameState));
                // The clock is read once, then thirty empty steps are fed, and it must have grown,
                // so time is running after the face-off.
                double clock = run.Get(() => Game.GameMan.GameClockMS);
                for (int i = 0; i < 30; i++)
                {
                    run.Send("");
                }
                Assert.True(run.Get(() => Game.GameMan.GameClockMS) > clock);
                Assert.Equal(90.0f, run.Get(() => Game.GameMan.mQuarterLength));
                Assert.Contains(" 1ST", run.Screen);
            }
        }

        [Fact]
        public void PlayersSkinTransformsFollowThemEveryFrame()
        {
            using (GameRun run = GameRun.Start(false))
            {
                StartMatch(run);
                // "14:3" appears once the clock has run down from 15:00, so the players are
                // already moving when the first sample is taken.
                run.WaitFor("14:3");
                float[] before = run.Get(() => SkinRoot());
                for (int i = 0; i < 5; i++)
                {
                    run.Send("");
                }
                float[] after = run.Get(() => SkinRoot());
                // xUnit compares the two arrays element by element, so the check passes if any
                // single coordinate has moved.
                Assert.NotEqual(before, after);
            }
        }

        // Translation of each away player's first skin transform, read in the game's domain.
        private static float[] SkinRoot()
        {
            System.Collections.Generic.List<float> list = new System.Collections.Generic.List<float>();
            foreach (Player p in Game.GameMan.AwayTeam.mPlayers)
            {
                // In an XNA Matrix the translation is held in M41, M42 and M43, so each player
                // adds its X and Y position to the list.
                Microsoft.Xna.Framework.Matrix m = p.mAnimationPlayer.GetSkinTransforms()[0];
                list.Add(m.M41);
                list.Add(m.M42);
            }
            return list.ToArray();
        }

        [Fact]
        public void AbandonGameFromTheInGameMenuReturnsToTheMainMenu()
        {
            using (GameRun run = GameRun.Start(false))
            {
                StartMatch(run);
                run.Press("Start");
                run.WaitFor("abandon game");
                foreach (string item in new[] { "continue game", "show replay", "controls", "manage lineup", "options", "restart game" })
                {
                    Assert.Contains(item, run.Screen);
                }
                // Six DPadDown presses step past the six items checked above. The A that follows
                // must lead back to the main menu ("exit game") with the match no longer active.
                for (int i = 0; i < 6; i++)
                {
                    run.Press("DPadDown");
                }
                run.Press("A");
                run.WaitFor("exit game");
                Assert.False(run.Get(() => Game.GameMan.GameActive));
            }
        }

        [Fact]
        public void NoPadOnASideIsToldTheComputerPlaysBothSides()
        {
            using (GameRun run = GameRun.Start(false))
            {
                OpenTeamSelect(run);
                // Here A is pressed without DPadLeft, so no pad has taken a side.
                run.Press("A");
                run.WaitFor("No controller has chosen a team,");
                Assert.Contains("so the computer will play both sides.", run.Screen);
            }
        }

        [Fact]
        public void ChangingTeamInTheTrialShowsThePurchaseMessage()
        {
            using (GameRun run = GameRun.Start(false))
            {
                OpenTeamSelect(run);
                run.Press("DPadLeft");
                run.WaitFor("Change Team");
                string home = run.Get(() => Game.GameMan.HomeTeam.TeamDefinition.TeamName);
                // RightShoulder asks for the next team, but a trial game shows the purchase
                // message instead. The home team name read before must therefore be unchanged
                // afterwards.
                run.Press("RightShoulder");
                run.WaitFor("Visit Marketplace");
                Assert.Equal(home, run.Get(() => Game.GameMan.HomeTeam.TeamDefinition.TeamName));
            }
        }
    }
}
