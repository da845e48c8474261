/*
 * Drives a running game through GameRun to check each entry of the in-game menu: continue, replay,
 * controls, lineup, options and restart. Each test starts a friendly, usually plays past the first
 * face-off, opens the menu with Start, then picks an entry by pressing DPadDown a set number of
 * times before A. Game state is read through run.Get, and the replay helpers read private
 * ReplayManager fields by reflection. Each test owns its GameRun in a using block, so it is
 * disposed even when an assertion fails.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace Lacrosse.Tests
{
    public class InGameMenuTests
    {

        // Plays on until the first face-off is won, then opens the in-game menu.
        private static void PlayThenOpenMenu(GameRun run, int steps)
        {
            run.StartFriendly();
            // The two teams' face-off wins summing to 1 marks the end of the opening face-off;
            // 3000 bounds the wait.
            run.Until(() => Game.GameMan.HomeTeam.TeamStats.NumFaceOffsWon + Game.GameMan.AwayTeam.TeamStats.NumFaceOffsWon == 1, 3000);
            Steps(run, steps);
            run.Press("Start");
            // The menu counts as open once "abandon game" appears on screen.
            run.WaitFor("abandon game");
        }

        private static void Steps(GameRun run, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each empty Send counts as one step, and the step counts in the tests rely on
                // this.
                run.Send("");
            }
        }

        // The ball positions the replay buffer holds, as x, y, z triples.
        private static float[] RecordedBall()
        {
            // Reads a non-public instance field by name; if the field is renamed, GetField returns
            // null and the GetValue call throws.
            Vector3[] all = (Vector3[])typeof(ReplayManager).GetField("BallPosArray", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game.ReplayMan);
            // Flattens the positions, so (1,2,3) and (4,5,6) become [1,2,3,4,5,6], which the test
            // then scans three values at a time.
            return all.SelectMany(v => new[] { v.X, v.Y, v.Z }).ToArray();
        }

        private static double PlaybackIndex()
        {
            return Convert.ToDouble(typeof(ReplayManager).GetField("PlaybackIndex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game.ReplayMan));
        }

        // The drawn ball, or nothing when it is the live one.
        private static float[] DrawnBall()
        {
            Vector3 v = Game.GameMan.MatchBall.mRenderPos;
            // An empty array tells the caller to step on and sample again.
            return v == Game.GameMan.MatchBall.mPos ? new float[0] : new[] { v.X, v.Y, v.Z };
        }

        [Fact]
        public void ShowReplayPlaysTheRecordedFramesAndYEndsIt()
        {
            using (GameRun run = GameRun.Start(false))
            {
                // 460 steps fill the 450-frame buffer with play after the face-off.
                PlayThenOpenMenu(run, 460);
                // Taken before the replay starts, so the check after playback shows that replaying
                // did not move the game clock.
                double clock = run.Get(() => Game.GameMan.GameClockMS);
                // One DPadDown then A picks the second entry, the replay.
                run.Press("DPadDown", "A");
                run.Until(() => Game.GameMan.ReplayActive, 10);
                Steps(run, 2);
                // Both the menu and the " 1ST" text leave the screen while the replay runs; the
                // continue test expects " 1ST" back once play resumes.
                Assert.DoesNotContain("continue game", run.Screen);
                Assert.DoesNotContain(" 1ST", run.Screen);
                float[] recorded = run.Get(() => RecordedBall());
                double start = run.Get(() => PlaybackIndex());
                System.Collections.Generic.List<string> balls = new System.Collections.Generic.List<string>();
                // Right after each frame the live position is copied for drawing and then replaced by
                // the replay's; a read in between sees the live ball and is taken again.
                for (int i = 0; balls.Count < 5 && i < 50; i++)
                {
                    // Samples every 10 steps, with at most 50 tries to collect 5 drawn positions.
                    Steps(run, 10);
                    float[] ball = run.Get(() => DrawnBall());
                    if (ball.Length == 0)
                    {
                        continue;
                    }
                    bool found = false;
                    for (int k = 0; k + 2 < recorded.Length; k += 3)
                    {
                        found |= recorded[k] == ball[0] && recorded[k + 1] == ball[1] && recorded[k + 2] == ball[2];
                    }
                    Assert.True(found, "ball drawn off the recorded path: " + string.Join(",", ball));
                    balls.Add(string.Join(",", ball));
                }
                // The ball may rest in the recorded stretch; the playback position itself moves on.
                Assert.NotEqual(start, run.Get(() => PlaybackIndex()));
                Assert.Equal(clock, run.Get(() => Game.GameMan.GameClockMS));
                Assert.True(run.Get(() => Game.GameMan.ReplayActive));

                // Y ends the replay and returns to the menu rather than to play.
                run.Press("Y");
                run.WaitFor("continue game");
                Assert.False(run.Get(() => Game.GameMan.ReplayActive));
            }
        }

        [Fact]
        public void ContinueGameResumesTheClock()
        {
            using (GameRun run = GameRun.Start(false))
            {
                PlayThenOpenMenu(run, 10);
                double clock = run.Get(() => Game.GameMan.GameClockMS);
                // With the menu open, 30 steps must leave the clock where it was.
                Steps(run, 30);
                Assert.Equal(clock, run.Get(() => Game.GameMan.GameClockMS));
                // A on the first entry, which is the highlighted one, continues the game.
                run.Press("A");
                Steps(run, 30);
                Assert.True(run.Get(() => Game.GameMan.GameClockMS) > clock);
                Assert.Contains(" 1ST", run.Screen);
                Assert.DoesNotContain("continue game", run.Screen);
            }
        }

        [Fact]
        public void EscapeOpensTheInGameMenuAndItStaysOpen()
        {
            using (GameRun run = GameRun.Start(false))
            {
                run.StartFriendly();
                // Pressed straight after the friendly starts, without waiting for a face-off.
                run.Press("Key.Escape");
                Steps(run, 10);
                // After 10 steps the screen must still be shown, so the menu did not close again
                // at once.
                Assert.False(run.Get(() => Game.MenuMan.CurrentScreen.IsHidden));
                Assert.Contains("continue game", run.Screen);
            }
        }

        [Fact]
        public void ControlsAndOptionsOpenFromTheInGameMenuAndReturnToIt()
        {
            using (GameRun run = GameRun.Start(false))
            {
                PlayThenOpenMenu(run, 10);
                // The third entry opens the controls screen, and A there returns to the menu.
                run.Press("DPadDown", "DPadDown", "A");
                run.WaitFor("Show With");
                Assert.Contains("Proceed", run.Screen);
                run.Press("A");
                run.WaitFor("continue game");

                int camera = run.Get(() => Game.GameSettings.CameraMode);
                // The fifth entry opens the options menu.
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("OPTIONS MENU");
                Assert.Contains("Overhead", run.Screen);
                // DPadRight on the fifth option row changes the camera mode, and the screen then
                // shows "Classic".
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadRight");
                run.WaitFor("Classic");
                Assert.NotEqual(camera, run.Get(() => Game.GameSettings.CameraMode));
                run.Press("B");
                run.WaitFor("continue game");
            }
        }

        [Fact]
        public void RestartGameStartsTheMatchAgain()
        {
            using (GameRun run = GameRun.Start(false))
            {
                PlayThenOpenMenu(run, 60);
                Assert.True(run.Get(() => Game.GameMan.GameClockMS) > 0);
                // The sixth entry restarts the match; "15:00" on screen marks the reset clock.
                run.Press("DPadDown", "DPadDown", "DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("15:00");
                Assert.Equal(0.0, run.Get(() => Game.GameMan.GameClockMS));
                Assert.Equal(GameManager.eGameState.FaceOff, run.Get(() => Game.GameMan.GameState));
                Assert.Equal(0, run.Get(() => Game.GameMan.HomeTeam.TeamScore + Game.GameMan.AwayTeam.TeamScore));
                Assert.DoesNotContain("continue game", run.Screen);
            }
        }

        [Fact]
        public void ManageLineupCallsTheNextAttackLineOn()
        {
            using (GameRun run = GameRun.Start(false))
            {
                PlayThenOpenMenu(run, 10);
                // The fourth entry opens the lineup screen.
                run.Press("DPadDown", "DPadDown", "DPadDown", "A");
                run.WaitFor("MANAGE LINEUP");
                int line = run.Get(() => Game.GameMan.HomeTeam.CurOLine);
                run.Press("DPadRight");
                // The line index wraps around: with 3 lines and CurOLine at 2, the next line is
                // (2+1)%3 = 0.
                Assert.Equal((line + 1) % run.Get(() => Game.GameMan.HomeTeam.mOLines.Length), run.Get(() => Game.GameMan.HomeTeam.CurOLine));
                // Each player called on is one of the new line's players off the pitch (one is called
                // only while a free field player of his kind can make way for him).
                int[][] called = run.Get(() => new[] { AttackLineOffThePitch(),
                    Game.GameMan.HomeTeam.mPlayersToComeOn.Select(p => Game.GameMan.HomeTeam.mSquad.IndexOf(p)).ToArray() });
                // Both lists come from one Get, so they reflect the same state; every player
                // called on must be one of the new line's players who are off the pitch.
                Assert.Subset(new System.Collections.Generic.HashSet<int>(called[0]), new System.Collections.Generic.HashSet<int>(called[1]));
                run.Press("B");
                run.WaitFor("continue game");
            }
        }

        // Squad places of the home team's current attack line players who are not on the pitch.
        private static int[] AttackLineOffThePitch()
        {
            Team t = Game.GameMan.HomeTeam;
            // Returns an empty array when the whole line is already on the pitch, and the lineup
            // test then allows no one to be called on.
            return t.mOLines[t.CurOLine].Where(p => !t.mPlayers.Contains(p)).Select(p => t.mSquad.IndexOf(p)).ToArray();
        }
    }
}
