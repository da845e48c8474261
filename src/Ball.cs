/*
 * Simulates and draws the match ball. Each Update either pins the ball to its holder's stick end
 * or steps it with per-millisecond gravity, drag, spin curl and ground bounces. The free branch
 * then reruns the same physics in coarse 50 ms steps to fill a 64-slot table of predicted
 * positions, which other code queries by time or by height. SyncPositions copies simulation fields
 * into the render fields (mRenderPos, mRenderState, mRenderHeldBy); on a networked client it
 * instead blends the extrapolated SimState and PreviousState. Render draws a shadow sprite and a
 * motion-blurred model from those render fields, and ReSet puts the ball at rest at the pitch
 * centre.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
namespace Lacrosse
{
    public class Ball
    {
        /// <summary>
        /// Position and velocity pair; SyncPositions advances each copy by its velocity times
        /// elapsed seconds, so Vel is in world units per second.
        /// </summary>
        public struct PlayerNetState
        {
            public Vector3 Pos;
            public Vector3 Vel;
        }

        /// <summary>
        /// In the held state, the position follows mHeldBy's stick end and Update skips the physics
        /// step.
        /// </summary>
        public enum BallStates
        {
            BallStateNormal = 0,
            BallStateHeld = 1,
        }

        /// <summary>
        /// On a networked client the render position is a blend of these two states; CutPos copies
        /// SimState into PreviousState.
        /// </summary>
        public PlayerNetState SimState = new PlayerNetState();
        public PlayerNetState PreviousState = new PlayerNetState();
        /// <summary>
        /// Weight of PreviousState in the client blend; SyncPositions lowers it by 0.5 per call and
        /// clamps it at 0, after which only SimState is shown.
        /// </summary>
        public float CurrentSmoothing = 0f;

        /// <summary>
        /// Controller index of the holder as seen by rendering, or -1 when nobody holds the ball.
        /// </summary>
        public int mRenderHeldByContIndex = -1;
        public BallStates mState;
        public BallStates mRenderState;
        public Player mHeldBy;
        public Player mRenderHeldBy;
        public Vector3 mPos;
        public Vector3 mPrevPos;
        public Vector3 mRenderPos;
        public Vector3 mVel;
        public Vector3 mPrevVel;
        public Matrix mRotMat;
        public Vector3 mAngVel;
        public Vector3 mSetPieceVel = new Vector3(0f,75f,40f);
        public Vector3 LastShotPos = new Vector3();
        /// <summary>
        /// Grows by the ball's speed on every Update, whether the ball is held or free, and is
        /// never reduced here.
        /// </summary>
        public float HighlightAngle = 0.0f;

        private Texture2D ShadTex;

        public int LastThrownByControllerIndex=-1;
        public Player LastTouchedBy;
        public Player LastHeldBy;
        public double LastTouchedAtTime;
        public bool LastThrowWasAShot;
        /// <summary>
        /// Counts ground contacts during real per-millisecond steps; it is zeroed while the ball is
        /// held and in ReSet.
        /// </summary>
        public int BounceCount;
        public int AssistControllerIndex = -1;
        public Player AssistPlayer;
        public Model BallModel;
        public double HeldTimer;
        Cue BounceCue;
        AudioEmitter BallEmitter = new AudioEmitter();
        /// <summary>
        /// Per-millisecond physics constants: gravity removed from Vel.Z each millisecond, bounce
        /// loss applied squared (0.64 of vertical speed kept), and the factor turning horizontal
        /// velocity into roll rate.
        /// </summary>
        static float mGravityValue = 0.0098f, mBounceLoss = 0.8f, mRotFactor = 0.008f;
        /// <summary>
        /// Coefficients of the quadratic in GetPassStrengthGivenDistance, plus its added constant
        /// and its floor.
        /// </summary>
        float mpassstrength= 1.3f, mpass2 = -0.01f, mminpassstrength = 10.0f, absminpassstrength = 25.0f;
        /// <summary>
        /// Spacing between motion-blur copies, scaled by velocity and by copy index.
        /// </summary>
        float MBFactor = 0.005f;
        float ballscale = 0.5f;
        float spinturn = 0.01f;
        /// <summary>
        /// Each predicted slot is 50 ms apart, so the 64 slots cover 3200 ms; the inverse is kept
        /// to avoid a division in GetBallPosnAtTime.
        /// </summary>
        static float mPredictedPositionTimeStep = 50f;
        float mInvPredictedPositionTimeStep = (1f / mPredictedPositionTimeStep);
        public Vector3[] mPredictedPositions = new Vector3[64];
        public void Init()
        {
            ReSet();
        }

        /// <summary>
        /// When true, blur copies are queued with FastRenderInstance and submitted after the loop
        /// instead of being drawn mesh by mesh.
        /// </summary>
        bool RenderInstanced = false;
        public void LoadGraphicsContent(bool loadAllContent, ContentManager ContentMan)
        {
            if (loadAllContent)
            {
                ShadTex = ContentMan.Load<Texture2D>("Gfx/Ball/Ball");
                BallModel = ContentMan.Load<Model>("Gfx/Ball/Ball2");

                // The per-mesh draw loop in Render assumes a single ball mesh, so loading stops
                // here if the model has more.
                if (BallModel.Meshes.Count > 1)
                    throw new InvalidOperationException("Too many ball meshes");
            }
        }
        /// <summary>
        /// Takes a snapshot of SimState into PreviousState, so the client blend in SyncPositions
        /// starts from the current simulated state.
        /// </summary>
        public void CutPos()
        {
            PreviousState.Pos = SimState.Pos;
            PreviousState.Vel = SimState.Vel;
        }

        public void SyncPositions()
        {
            mRenderHeldBy = mHeldBy;
            if (mRenderHeldBy != null)
                mRenderHeldByContIndex = mHeldBy.mPlayerControlled;
            else
                mRenderHeldByContIndex = -1;

            mRenderState = mState;

            if (Game.GameMan.NetworkGame)
            {
                // A held ball goes straight to the stick end, skipping smoothing, and mPos is
                // updated to match.
                if (mState == BallStates.BallStateHeld)
                {
                    mPos = mRenderPos = mHeldBy.GetStickEnd();
                }
                else
                {
                    if (!Game.GameMan.GameNet.IAmServer)
                    {
                        // Lerp(Sim, Prev, t) is Sim + (Prev - Sim) * t, so t = 0 shows pure
                        // SimState. For example, with CurrentSmoothing at 1, this call drops it to
                        // 0.5 and gives the midpoint; the next call drops it to 0 and gives
                        // SimState.
                        float SmoothTime = 0.5f;
                        CurrentSmoothing -= SmoothTime;
                        if (CurrentSmoothing < 0)
                            CurrentSmoothing = 0f;

                        // Both states are extrapolated by their own velocity before blending, so
                        // the ball keeps moving between updates.
                        SimState.Pos += SimState.Vel * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                        PreviousState.Pos += PreviousState.Vel * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                        mRenderPos = Vector3.Lerp(SimState.Pos, PreviousState.Pos, CurrentSmoothing);
                    }
                    else
                        mRenderPos = mPos;
                }
            }
            else
            {
                mRenderPos = mPos;
            }
        }

        /// <summary>
        /// Runs the physics on copies of the position, velocity and spin in non-real 50 ms steps,
        /// so the live ball, bounce count and pass clock are untouched; slot i holds the position
        /// after (i + 1) × 50 ms.
        /// </summary>
        public void UpdatePredictedPositions()
        {
            Vector3 saveVel = mVel;
            Vector3 tempPos = mPos;
            Vector3 tempVel = mVel;
            Vector3 tempAngVel = mAngVel;
            for (int i = 0; i < mPredictedPositions.Length; i++)
            {
                UpdatePosition(ref tempPos, ref tempVel, ref tempAngVel, mPredictedPositionTimeStep, false);
                mPredictedPositions[i] = tempPos;
            }
            mVel = saveVel;
        }

        /// <summary>
        /// Returns the time of the first predicted slot whose height is below the given value. For
        /// example, if slot 2 is the first, the result is 150 ms. The smallest result is 50 even if
        /// the ball is already low, and 3200 is returned when no slot qualifies.
        /// </summary>
        public float GetTimeUntilBallIsBelowHeight(float height)
        {
            for (int i = 0; i < mPredictedPositions.Length; i++)
            {
                if (mPredictedPositions[i].Z < height)
                {
                    return (i + 1) * mPredictedPositionTimeStep;
                }
            }
            return mPredictedPositions.Length * mPredictedPositionTimeStep;
        }

        //returns false if timeinms is greater than the predicted positions length times the step
        public bool GetBallPosnAtTime(float timeinms, ref Vector3 BallPos)
        {
            // Times of 3200 ms or more fall through to the last slot and report false. Negative
            // times give a negative index and so the current position.
            if (timeinms < mPredictedPositionTimeStep * mPredictedPositions.Length)
            {
                // The index is round(time / 50) - 1, as slot i is the position after (i + 1) x 50
                // ms. For example, 120 ms gives slot 1. Times under 25 ms use the current position.
                int PredictedBallIndex = (int)(timeinms * mInvPredictedPositionTimeStep + 0.5f) - 1;
                if (PredictedBallIndex < 0)
                {
                    BallPos = mPos;
                }
                else
                {
                BallPos = mPredictedPositions[PredictedBallIndex];
                }
                return true;
            }
            else
            {
                BallPos = mPredictedPositions[mPredictedPositions.Length - 1];
                return false;
            }
        }

        /// <summary>
        /// Centres the ball from the pitch's WorldDims, stops it, resets its rotation, and clears
        /// holder, touch and assist data. It also aligns both network states with the new position,
        /// so no stale blend remains.
        /// </summary>
        public void ReSet()
        {
            BounceCount = 0;
            mPos.X = 0.5f * Game.PitchRend.WorldDims.X;
            mPos.Y = 0.5f * Game.PitchRend.WorldDims.Y;
            mPos.Z = 0f;
            mPrevPos = mPos;
            LastShotPos = mPos;
            mVel = Vector3.Zero;
            mPrevVel = mVel;
            mAngVel = mVel;
            LastThrownByControllerIndex = -1;

            mRotMat = Matrix.Identity;

            mState = BallStates.BallStateNormal;
            HeldTimer = 0.0;
            mHeldBy = null;
            LastTouchedBy = null;
            LastHeldBy = null;

            SimState.Pos = mPos;
            PreviousState.Pos = mPos;
            SimState.Vel = mVel;
            PreviousState.Vel = mVel;

            AssistControllerIndex = -1;
            AssistPlayer = null;
        }

        public void Render()
        {
            #region Shadow
            // The shadow is a sprite scaled by 0.12, placed at the ball's shadow-projected
            // position with Z fixed at 0.001 just above the ground, and tinted black at half the
            // current shadow alpha.
            Matrix ShadMat = Matrix.Identity;
            Matrix MyMat = Matrix.Identity;
            ShadMat.M11 = 0.12f;
            ShadMat.M22 = 0.12f;
            ShadMat.M33 = 0.12f;
            Vector3 SM = Vector3.Transform(mRenderPos, Game.GameRenderer.CurrentShadProjMat());
            ShadMat.M41 = SM.X;
            ShadMat.M42 = SM.Y;
            ShadMat.M43 = 0.001f;
            Color tintcolor = new Color((byte)0, (byte)0, (byte)0, (byte)(Game.GameRenderer.CurrentShadowColour().A/2));
            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(tintcolor.ToVector4());
            Game.GameRenderer.RenderSprite(ref ShadMat, ShadTex, Game.GameRenderer.Basic);
            #endregion

            // The Basic effect's tint is set back to white after the shadow, so the black tint
            // does not carry over.
            Game.GameRenderer.Basic.Parameters["TintColor"].SetValue(Color.White.ToVector4());

            MyMat = mRotMat;
            MyMat.M41 = mRenderPos.X;
            MyMat.M42 = mRenderPos.Y;
            MyMat.M43 = mRenderPos.Z;

            Effect eff = Game.GameRenderer.BasicLit;
            
            eff.Parameters["World"].SetValue(MyMat);

            // Blur copies trail opposite to the simulated velocity, not to any smoothed render
            // motion.
            Vector3 motionvec = -mVel;
            #region Motinblur
            // Five blur copies normally; during a replay a single copy is drawn.
            float numIts = 5;
            //if we're part of a replay, no motion blur because if we don't run the motion detectors its all really confusing.
            if (Game.GameMan.ReplayActive)
                numIts = 1;

            for (int i = 0; i < numIts; i++)
            {
                // Scale and alpha fall off quadratically with copy index: i = 0 gives 1, i = 1
                // gives 25/36 ≈ 0.69, and i = 4 gives 4/36 ≈ 0.11, so later copies are smaller and
                // fainter.
                float intensity = (6 - i) * (6 - i) / (6f * 6f);
                Matrix scalemat = Matrix.CreateScale(intensity*ballscale);
                MyMat = mRotMat;
                Matrix.Multiply(ref scalemat, ref MyMat, out MyMat);

                if (intensity > 1f)
                    intensity = 1f;

                // Copy i is shifted by i × MBFactor times the reversed velocity; copy 0 sits
                // exactly at the render position.
                MyMat.M41 = mRenderPos.X + (motionvec.X * i * MBFactor);
                MyMat.M42 = mRenderPos.Y + (motionvec.Y * i * MBFactor);
                MyMat.M43 = mRenderPos.Z + (motionvec.Z * i * MBFactor);

                if (!RenderInstanced)
                {
                    eff.Parameters["World"].SetValue(MyMat);
                    Color TintColor = new Color((byte)255, (byte)255, (byte)255, (byte)(intensity * 255f));
                    eff.Parameters["TintColor"].SetValue(TintColor.ToVector4());
                    eff.Begin();
                    // The mesh is drawn by hand: set the index buffer, then for each pass and part
                    // set the vertex declaration, the stream and the texture from the part's
                    // BasicEffect, issue an indexed draw, and count the call.
                    foreach (ModelMesh mesh in BallModel.Meshes)
                    {
                        // Assign the appropriate values to each of 
                        // the parts in the current mesh.
                        Game.graphics.GraphicsDevice.Indices = mesh.IndexBuffer;
                        foreach (EffectPass pass in eff.CurrentTechnique.Passes)
                        {
                            pass.Begin();
                            foreach (ModelMeshPart meshPart in mesh.MeshParts)
                            {
                                Game.graphics.GraphicsDevice.VertexDeclaration =
                                    meshPart.VertexDeclaration;

                                Game.graphics.GraphicsDevice.Vertices[0].SetSource(
                                    mesh.VertexBuffer, meshPart.StreamOffset,
                                    meshPart.VertexStride);


                                BasicEffect meshEffect =
                                    (BasicEffect)meshPart.Effect;
                                Game.graphics.GraphicsDevice.Textures[0] =
                                    meshEffect.Texture;

                                Game.graphics.GraphicsDevice.DrawIndexedPrimitives(
                                    PrimitiveType.TriangleList, meshPart.BaseVertex, 0,
                                    meshPart.NumVertices, meshPart.StartIndex,
                                    meshPart.PrimitiveCount);
                                Game.GameRenderer.DIPCallCount++;

                            }
                            pass.End();
                        }

                    }
                    eff.End();
                }
                else
                {
                    Game.GameRenderer.FastRenderInstance(ref MyMat, Game.GameRenderer.BasicLitVFetch);
                }
            }
            // Queued instances are submitted in one batch after all copies are added, and then the
            // fetch effect is ended.
            if (RenderInstanced)
            {
                Game.GameRenderer.KickFastInstances(Game.GameRenderer.BasicLitVFetch);
                Game.GameRenderer.BasicLitVFetch.End();
            }
            #endregion

            // The lit effect's tint goes back to white, since the last blur copy left it partly
            // transparent.
            eff.Parameters["TintColor"].SetValue(Color.White.ToVector4());
        }


        /// <summary>
        /// Strength is 1.3d − 0.01d² + 10, with a floor of 25. For example, d = 10 gives 22, raised
        /// to 25, and d = 40 gives 46. The curve peaks at d = 65 with 52.25 and falls for longer
        /// distances.
        /// </summary>
        public float GetPassStrengthGivenDistance(float distancereq)
        {
            float PassStrengthRequired = mpassstrength * distancereq + mpass2 * (distancereq * distancereq) + mminpassstrength;
            if (PassStrengthRequired < absminpassstrength)
                PassStrengthRequired = absminpassstrength;
            return PassStrengthRequired;
        }
        /// <summary>
        /// Two modes. ForReal steps one millisecond at a time (a 16.7 ms frame gives 16 steps, and
        /// at least one always runs) and does the bounce bookkeeping. The other mode takes a single
        /// step scaled by ms, for the prediction table.
        /// </summary>
        private bool UpdatePosition(ref Vector3 Pos, ref Vector3 Vel, ref Vector3 AngVel, float ms, bool ForReal)
        {
            bool BallBounced = false;
            if (ForReal)
            {
                #region PerMillisecondSteps
                for (int i = 0; i < Math.Max(1, (int)(ms)); i++)
                {
                    // Roll about X and Y follows horizontal travel, while Z spin decays by 0.1%
                    // per millisecond.
                    AngVel.X = Vel.X * mRotFactor;
                    AngVel.Y = Vel.Y * mRotFactor;

                    AngVel.Z = AngVel.Z * 0.999f;

                    Vel.Z -= mGravityValue;
                    Vector3 velnorm = Vel;
                    GameManager.SafeNormalize(ref velnorm);
                    // Drag is proportional to speed squared along the direction of motion. It is
                    // skipped for near-zero speeds, where the normalized vector is not meaningful.
                    float speedsq = Vel.LengthSquared();

                    if (speedsq > 0.0001f)
                        Vel = Vel - 0.00004f * speedsq * velnorm;

                    // Z spin curls the velocity around the vertical axis, bending the ball's path.
                    Matrix Transformer = Matrix.CreateRotationZ(AngVel.Z * spinturn);
                    Vel = Vector3.Transform(Vel, Transformer);
                    Pos += (Vel * 0.001f);

                    // A ball below ground is mirrored back above it, and its vertical speed is
                    // reversed and scaled by 0.64. Any holder and pending pass targets are
                    // cleared, and if a pass target was set and the throw was not a shot,
                    // UpdatePassClock gets −5.
                    if (Pos.Z < 0f)
                    {
                        BounceCount++;
                        mHeldBy = null;
                        if (Game.GameMan.HomeTeam.LastPassTarget != null || Game.GameMan.AwayTeam.LastPassTarget != null)
                        {
                            if (!LastThrowWasAShot)
                                Game.GameMan.UpdatePassClock(-5.0);

                        }
                        Game.GameMan.HomeTeam.LastPassTarget = null;
                        Game.GameMan.AwayTeam.LastPassTarget = null;
                        // Both branches differ only in the extra speed-based loss: 0.0003 when
                        // vertical speed is under 0.05, as for a rolling ball, and 0.012 for a
                        // real impact.
                        if (Math.Abs(Vel.Z) < 0.05f)
                        {
                            Pos.Z = -Pos.Z;
                            Vel.Z = -Vel.Z * mBounceLoss * mBounceLoss;
                            if (speedsq > 0.0001f)
                                Vel = Vel - 0.0003f * speedsq * velnorm;
                            BallBounced = true;
                        }
                        else
                        {
                            Pos.Z = -Pos.Z;
                            Vel.Z = -Vel.Z * mBounceLoss * mBounceLoss;
                            if (speedsq > 0.0001f)
                                Vel = Vel - 0.012f * speedsq * velnorm;
                            BallBounced = true;
                        }

                    }

                }
                #endregion
            }
            else
            {
                AngVel.X = Vel.X * mRotFactor;
                AngVel.Y = Vel.Y * mRotFactor;

                // Math.Pow(0.999, ms) gives the same decay as ms separate per-millisecond steps;
                // the other terms are multiplied by ms in a single Euler step.
                AngVel.Z = AngVel.Z *(float)Math.Pow(0.999,(double)ms);

                Vel.Z -= mGravityValue * ms;
                Vector3 velnorm = Vel;
                GameManager.SafeNormalize(ref velnorm);
                float speedsq = Vel.LengthSquared();

                if (speedsq > 0.0001f)
                    Vel = Vel - 0.00004f * ms * speedsq * velnorm;

                Matrix Transformer = Matrix.CreateRotationZ(AngVel.Z * spinturn * ms);
                Vel = Vector3.Transform(Vel, Transformer);
                Pos += (Vel * 0.001f*ms);

                if (Pos.Z < 0f)
                {
                    if (Math.Abs(Vel.Z) < 0.05f)
                    {
                        Pos.Z = -Pos.Z;
                        Vel.Z = -Vel.Z * mBounceLoss * mBounceLoss;
                        if (speedsq > 0.0001f)
                            Vel = Vel - 0.0003f * speedsq * velnorm;
                        BallBounced = true;
                    }
                    else
                    {
                        Pos.Z = -Pos.Z;
                        Vel.Z = -Vel.Z * mBounceLoss * mBounceLoss;
                        if (speedsq > 0.0001f)
                            Vel = Vel - 0.012f * speedsq * velnorm;
                        BallBounced = true;
                    }

                }

                
            }
            return BallBounced;
        }

        /// <summary>
        /// Stores the previous position and velocity, then either tracks the holder or runs the
        /// real physics and prediction, and finally plays a bounce sound if a strong enough bounce
        /// happened.
        /// </summary>
        public void Update()
        {
            mPrevVel = mVel;
            mPrevPos = mPos;
            bool BallBounced = false;

            if (mState == BallStates.BallStateHeld)
            {
                HeldTimer += Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                // Assist credit is dropped once the ball has been held for more than 2.5 seconds.
                if (HeldTimer > 2.5)
                {
                    AssistControllerIndex = -1;
                    AssistPlayer = null;
                }
                BounceCount = 0;

                if (mHeldBy != null)
                {
                    if (mHeldBy.mSinBinTimer == 999.0)
                        mHeldBy.mSinBinTimer = 0.0;
                    mPos = mHeldBy.GetStickEnd();
                    mVel = mHeldBy.mPlayerVel;
                }
                // While held, every predicted slot equals the current position, so time and height
                // queries return the stick end.
                for (int i = 0; i < mPredictedPositions.Length; i++)
                    mPredictedPositions[i] = mPos;
                
                HighlightAngle += mVel.Length();
            }
            else
            {
                HighlightAngle += mVel.Length();
                HeldTimer = 0f;

                BallBounced = UpdatePosition(ref mPos, ref mVel, ref mAngVel, (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds, true);
                UpdatePredictedPositions();
                // Spin is applied as rotations about Y, X and Z, each angle being angular velocity
                // times elapsed milliseconds, multiplied onto the accumulated rotation.
                Matrix a = Matrix.CreateRotationY(mAngVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds);
                Matrix b = Matrix.CreateRotationX(-mAngVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds);
                Matrix c = Matrix.CreateRotationZ(mAngVel.Z * (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds);
                Matrix.Multiply(ref mRotMat, ref a, out mRotMat);
                Matrix.Multiply(ref mRotMat, ref b, out mRotMat);
                Matrix.Multiply(ref mRotMat, ref c, out mRotMat);
            }
            if (BallBounced)
            {
                // The sound plays only when vertical speed after the bounce exceeds 0.5 and audio
                // is on; a new cue is fetched each time and placed in 3D at the ball.
                if (Math.Abs(mVel.Z) > 0.5f)
                    if (Game.AudioEnabled)
                    {
                        BounceCue = Game.GameSoundBank.GetCue("Bounce");
                        BallEmitter.Position = mPos;
                        BallEmitter.Velocity = mVel;
                        BounceCue.Apply3D(Game.mAudioListener, this.BallEmitter);
                        BounceCue.SetVariable("BounceStrength", Game.GameMan.MatchBall.mVel.Z * 30f);
                        BounceCue.Play();
                    }

            }
        }

        
    }
}
