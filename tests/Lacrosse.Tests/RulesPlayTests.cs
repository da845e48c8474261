using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Lacrosse.Tests
{
    // The match rules in open play, with pad one carrying the ball: physics (JelloPhysics),
    // animation events (SkinnedModel) and the pad.
    public class RulesPlayTests
    {

        // Index in the home team of the forward pad one is given, in the game's domain.
        private static int sCarrier = -1;

        private static Player Pad1()
        {
            return Game.GameMan.HomeTeam.mPlayers[sCarrier];
        }

        private static float[] Pad1Pos()
        {
            Vector3 p = Pad1().GetPos();
            return new[] { p.X, p.Y, Pad1().mPlayerControlled };
        }

        // Holds a stick word for some steps; returns the pad-one player's move.
        private static Vector2 Walk(GameRun run, string line, int steps)
        {
            float[] a = run.Get(() => Pad1Pos());
            for (int i = 0; i < steps; i++)
            {
                run.Send(line);
            }
            float[] b = run.Get(() => Pad1Pos());
            Assert.Equal(0, b[2]);
            return new Vector2(b[0] - a[0], b[1] - a[1]);
        }

        // Once play is on after the face-off, pad one takes the home team's first forward, who is
        // handed the ball the way a won face-off hands it (Player.PlayFaceOff), at the pitch
        // centre between the goals with nobody near; the game's draws are seeded.
        private static void ToPadOneCarrying(GameRun run)
        {
            run.StartFriendly();
            run.Until(() => Game.GameMan.GameState == GameManager.eGameState.InPlay, 3000);
            run.Get(() =>
            {
                Game.GameMan.SetPieceRand = new System.Random(1);
                sCarrier = Game.GameMan.HomeTeam.mPlayers.FindIndex(p => p.mRole == Formation.ePlayerRoles.Forward);
                Player c = Pad1();
                foreach (Player p in Game.GameMan.HomeTeam.mPlayers)
                {
                    p.mPlayerControlled = -1;
                }
                c.mPlayerControlled = 0;
                Vector2 mid = Game.PitchRend.WorldDims * 0.5f;
                c.SetPos(mid.X, mid.Y);
                c.FreezeTime = 0;
                foreach (Player p in Game.GameMan.HomeTeam.mPlayers.Concat(Game.GameMan.AwayTeam.mPlayers))
                {
                    if (p != c && (p.mPhysBody.DerivedPosition - mid).Length() < 8.0f)
                    {
                        p.SetPos(p.GetPos().X, p.GetPos().Y + (p.GetPos().Y < mid.Y ? -8.0f : 8.0f));
                    }
                }
                Ball b = Game.GameMan.MatchBall;
                b.LastThrowWasAShot = false;
                b.mState = Ball.BallStates.BallStateHeld;
                b.mHeldBy = c;
                b.LastTouchedBy = c;
                b.LastHeldBy = c;
                c.mKickVec = c.mLastKickVec = Vector2.Zero;
                c.mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eGroundBall], true, false);
                c.mAnimationPlayer.StopOverlay();
                b.LastThrownByControllerIndex = 0;
                b.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                return 0;
            });
            run.Send("");
            Assert.True(run.Get(() => Pad1().IHaveTheBall() && Pad1().mPlayerControlled == 0));
        }

        private static Vector2 AwayGoal()
        {
            Vector3 g = Game.GameMan.AwayTeam.mOurGoal;
            return new Vector2(g.X, g.Y);
        }

        private static Vector2 HomeGoal()
        {
            Vector3 g = Game.GameMan.HomeTeam.mOurGoal;
            return new Vector2(g.X, g.Y);
        }

        private static Vector2 ToCentre(Vector2 from)
        {
            Vector2 c = Game.PitchRend.WorldDims * 0.5f - from;
            c.Normalize();
            return c;
        }

        private static float CarrierGap()
        {
            Vector2 c = Pad1().mPhysBody.DerivedPosition;
            Vector2 d = Game.GameMan.AwayTeam.mPlayers[1].mPhysBody.DerivedPosition;
            return (c - d).Length();
        }

        [Fact]
        public void OpposingPlayersThatMeetArePushedApart()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToPadOneCarrying(run);
                // An away defender runs into pad one's carrier, who stands still.
                run.Get(() =>
                {
                    Vector3 at = Pad1().GetPos();
                    Game.GameMan.AwayTeam.mPlayers[1].SetPos(at.X + 0.9f, at.Y);
                    return 0;
                });
                for (int i = 0; i < 3; i++)
                {
                    run.Send("");
                }
                float gap = run.Get(() => CarrierGap());
                Assert.True(gap > 1.0f, "gap " + gap);
            }
        }

        [Fact]
        public void AnAttackerCannotWalkIntoTheOpposingCrease()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToPadOneCarrying(run);
                run.Get(() =>
                {
                    Vector2 at = AwayGoal() + ToCentre(AwayGoal()) * 4.5f;
                    Pad1().SetPos(at.X, at.Y);
                    return 0;
                });
                // The stick pushed up runs toward the far end, where the away crease is.
                Assert.True(run.Get(() => ToCentre(AwayGoal()).Y) < 0);
                float nearest = float.MaxValue;
                for (int i = 0; i < 40; i++)
                {
                    run.Send("LeftThumbstickUp");
                    nearest = System.Math.Min(nearest, run.Get(() => (new Vector2(Pad1Pos()[0], Pad1Pos()[1]) - AwayGoal()).Length()));
                }
                Assert.True(nearest > 2.6f, "nearest " + nearest);
                Assert.True(nearest < 3.4f, "never reached the crease: " + nearest);
            }
        }

        // Distance from pad one's player to the nearest goal outline (0 inside it).
        private static float GoalGap()
        {
            JelloPhysics.Body[] goals = (JelloPhysics.Body[])typeof(GameManager).GetField("mGoalBods",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Game.GameMan);
            Vector2 p = Pad1().mPhysBody.DerivedPosition;
            float best = float.MaxValue;
            foreach (JelloPhysics.Body g in goals)
            {
                int n = g.PointMassCount;
                bool inside = false;
                for (int i = 0, j = n - 1; i < n; j = i++)
                {
                    Vector2 a = g.getPointMass(i).Position;
                    Vector2 b = g.getPointMass(j).Position;
                    if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
                    {
                        inside = !inside;
                    }
                    float t = MathHelper.Clamp(Vector2.Dot(p - a, b - a) / (b - a).LengthSquared(), 0, 1);
                    best = System.Math.Min(best, (p - (a + (b - a) * t)).Length());
                }
                if (inside)
                {
                    return 0;
                }
            }
            return best;
        }

        [Fact]
        public void TheGoalStopsAPlayerInHisOwnCrease()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToPadOneCarrying(run);
                // Behind his own goal (the keeper stands in front of it), walking up into it.
                run.Get(() =>
                {
                    Vector2 at = HomeGoal() - ToCentre(HomeGoal()) * 2.0f + new Vector2(0.3f, 0);
                    Pad1().SetPos(at.X, at.Y);
                    return 0;
                });
                Assert.True(run.Get(() => ToCentre(HomeGoal()).Y) > 0);
                float nearest = float.MaxValue;
                for (int i = 0; i < 30; i++)
                {
                    run.Send("LeftThumbstickUp");
                    nearest = System.Math.Min(nearest, run.Get(() => GoalGap()));
                }
                Assert.InRange(nearest, 0.35f, 0.7f);
            }
        }

        // Holder's index in the home team (-1: none holds the ball), then each home player's pass
        // overlay time (-1: not passing).
        private static float[] PassState()
        {
            System.Collections.Generic.List<float> s = new System.Collections.Generic.List<float>();
            s.Add(Game.GameMan.HomeTeam.mPlayers.FindIndex(p => p.IHaveTheBall()));
            foreach (Player p in Game.GameMan.HomeTeam.mPlayers)
            {
                bool passing = p.mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass];
                s.Add(passing ? (float)p.mAnimationPlayer.Overlay.TimeValue.TotalSeconds : -1.0f);
            }
            return s.ToArray();
        }

        [Fact]
        public void APassLeavesTheStickWhenTheOverlayPassesItsEventTime()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToPadOneCarrying(run);
                int passer = (int)run.Get(() => PassState())[0];
                // Held: the wind-up stops at the clip's hold time, the ball stays.
                for (int i = 0; i < 7; i++)
                {
                    run.Send("RightTrigger");
                }
                float[] s = run.Get(() => PassState());
                Assert.Equal(passer, (int)s[0]);
                Assert.Equal(0.15f, s[1 + passer], 3);
                // Released: the ball stays in the stick until the step whose overlay time passes 0.3 s.
                float last = 0;
                for (int i = 0; i < 10 && s[0] == passer; i++)
                {
                    last = s[1 + passer];
                    run.Send("");
                    s = run.Get(() => PassState());
                }
                Assert.NotEqual(passer, (int)s[0]);
                Assert.InRange(last, 0.3f - 0.034f, 0.3f);
                Assert.True(s[1 + passer] > 0.3f);
                // The loose ball dropped from rest 5 up: the time until it is below 2.7 is that of
                // the first predicted spot below it (slot i is the spot after (i + 1) x 50 ms), and
                // the spot the intercept takes for that time is that slot.
                float[] drop = run.Get(() =>
                {
                    Ball b = Game.GameMan.MatchBall;
                    b.mPos.Z = 5.0f;
                    b.mVel = Vector3.Zero;
                    b.UpdatePredictedPositions();
                    float t = b.GetTimeUntilBallIsBelowHeight(2.7f);
                    Vector3 at = Vector3.Zero;
                    b.GetBallPosnAtTime(t, ref at);
                    int slot = System.Array.FindIndex(b.mPredictedPositions, p => p.Z < 2.7f);
                    return new[] { t, slot, at.Z, b.mPredictedPositions[slot].Z };
                });
                Assert.Equal((drop[1] + 1) * 50.0f, drop[0]);
                Assert.Equal(drop[3], drop[2]);
            }
        }

        [Fact]
        public void TheLeftStickSteersPadOnesPlayer()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToPadOneCarrying(run);
                Vector2 up = Walk(run, "LeftThumbstickUp", 20);
                Vector2 right = Walk(run, "LeftThumbstickRight", 20);
                Vector2 down = Walk(run, "LeftThumbstickDown", 20);
                string moves = up + " " + right + " " + down;
                Assert.True(up.Length() > 0.5f && right.Length() > 0.5f && down.Length() > 0.5f, moves);
                Assert.True(Vector2.Dot(up, down) < 0, moves);
                Assert.True(System.Math.Abs(Vector2.Dot(up, right)) < 0.5f * up.Length() * right.Length(), moves);
            }
        }

        // Game.GameMan.SetPieceRand in place of the seeded one: every draw comes out 0, so any
        // chance above nought happens.
        private class Unlucky : System.Random
        {
            public override double NextDouble()
            {
                return 0.0;
            }

            protected override double Sample()
            {
                return 0.0;
            }
        }

        private static double sCheckFrom = double.MaxValue;

        // Ball state, whether the carrier last held it, away forced turnovers, whether the carrier
        // was hit since the check was set up, and whether the two bodies stay apart.
        private static string CheckState()
        {
            Player c = Pad1();
            Player d = Game.GameMan.AwayTeam.mPlayers[1];
            return Game.GameMan.MatchBall.mState + " " + (Game.GameMan.MatchBall.LastHeldBy == c) + " "
                + Game.GameMan.AwayTeam.TeamStats.NumForcedTurnovers + " "
                + (c.LastContactTime >= sCheckFrom) + " "
                + ((c.mPhysBody.DerivedPosition - d.mPhysBody.DerivedPosition).Length() > 1.3f);
        }

        [Fact]
        public void AStickCheckOnTheCarriersBodyCanKnockTheBallLoose()
        {
            using (GameRun run = GameRun.Start(false))
            {
                ToPadOneCarrying(run);
                Assert.Equal("BallStateHeld True 0 False True", run.Get(() => CheckState()));
                // An away defender stands 1.4 to the carrier's left, bodies apart (radius 0.65), his
                // stick laid out toward the carrier's body; every draw is a hit.
                run.Get(() =>
                {
                    Vector2 at = Pad1().mPhysBody.DerivedPosition;
                    Game.GameMan.AwayTeam.mPlayers[1].SetPos(at.X - 1.4f, at.Y - 0.15f);
                    Game.GameMan.SetPieceRand = new Unlucky();
                    sCheckFrom = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                    return 0;
                });
                run.Send("");
                Assert.Equal("BallStateNormal True 1 True True", run.Get(() => CheckState()));
            }
        }
    }
}
