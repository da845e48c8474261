using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Lacrosse
{
    /// <summary>
    /// The match officials. They run the face-off (the takers are called down once both are set,
    /// then the whistle goes after a short random wait), say when a set piece may be taken, hold
    /// the referee's leanings used when fouls are judged, and place the referee near the play so
    /// his whistle is heard from there.
    /// </summary>
    public class Officials
    {
        /// <summary>
        /// An official on the pitch. He is not drawn; his emitter places the whistle sounds.
        /// </summary>
        public class Official
        {
            public Vector3 mPos;
            public Vector3 mVel;
            public AudioEmitter mAudioEmitter = new AudioEmitter();
        }

        /// <summary>
        /// Element 0 is the referee; every whistle is played from him.
        /// </summary>
        public Official[] mOfficials = new Official[] { new Official() };

        /// <summary>
        /// Higher severity calls more fouls; RoboRef sets 1 to call everything. A positive home
        /// bias makes calls against the home side rarer and against the away side more frequent.
        /// </summary>
        public float mRefSeverity = 0.5f;
        public float mRefHomeBias = 0.05f;

        /// <summary>
        /// Set when the face-off whistle goes. FaceOffMS is the game clock then, in milliseconds;
        /// the face-off takers time their draw from it.
        /// </summary>
        public bool WhistledForFaceOff = false;
        public double FaceOffMS = 0;

        /// <summary>
        /// Face-off results, filled in by the takers and sent to network clients: who won, whether
        /// it was jumped, and the clock when each team stopped its face-off clock.
        /// </summary>
        public bool FaceOffJumped = false;
        public bool HomeTeamWonFaceOff = false;
        public bool HomeTeamStoppedFOClock = false;
        public bool AwayTeamStoppedFOClock = false;
        public double HomeFaceOffMS = 0;
        public double AwayFaceOffMS = 0;

        /// <summary>
        /// Seconds left before the face-off whistle, or below 0 while the takers have not been
        /// called down yet.
        /// </summary>
        private float mWhistleTimer = -1.0f;
        private const float MinWhistleWait = 1.0f;
        private const float MaxWhistleWait = 2.5f;

        /// <summary>
        /// The face-off being run, known by the quarter it belongs to: a quarter ending during a
        /// face-off starts a new one.
        /// </summary>
        private bool mInFaceOff = false;
        private int mFaceOffQuarter = 0;

        /// <summary>
        /// The referee stays this far from the ball and runs at most this fast (units, seconds).
        /// </summary>
        private const float RefDistance = 5.0f;
        private const float RefSpeed = 7.0f;

        /// <summary>
        /// Called once the pitch is loaded.
        /// </summary>
        public void Init()
        {
            mRefSeverity = 0.5f;
            mRefHomeBias = 0.05f;
            PlaceOfficials();
            ClearFaceOff();
        }

        /// <summary>
        /// Start of a match: the game opens with a face-off.
        /// </summary>
        public void ReSet()
        {
            PlaceOfficials();
            ClearFaceOff();
            mInFaceOff = false;
        }

        public void Update()
        {
            float Elapsed = (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            GameManager GM = Game.GameMan;

            MoveReferee(Elapsed);

            if (GM.GameState != GameManager.eGameState.FaceOff)
            {
                if (mInFaceOff)
                {
                    // The face-off is over; its prompt fades out.
                    mInFaceOff = false;
                    mWhistleTimer = -1.0f;
                    Game.OSDRend.mDisplayFaceOffTimers = false;
                    Game.OSDRend.mDisplayFaceOffPrompt = false;
                }
                return;
            }

            if (!mInFaceOff || mFaceOffQuarter != GM.QuartersPlayed)
            {
                ClearFaceOff();
                mInFaceOff = true;
                mFaceOffQuarter = GM.QuartersPlayed;
                Game.OSDRend.mDisplayFaceOffTimers = false;
                Game.OSDRend.mDisplayFaceOffPrompt = false;
            }

            if (WhistledForFaceOff)
                return;

            if (mWhistleTimer < 0.0f)
            {
                // Both takers set: call them down and pick when to blow. Network clients run the
                // same countdown from the time sent to them.
                if (ReadyForFaceoff())
                {
                    mWhistleTimer = MinWhistleWait +
                        (MaxWhistleWait - MinWhistleWait) * (float)GM.SetPieceRand.NextDouble();
                    Game.OSDRend.mDisplayFaceOffTimers = true;
                    Game.OSDRend.mDisplayFaceOffPrompt = false;
                    if (GM.NetworkGame && GM.GameNet.IAmServer)
                        GM.GameNet.SendFaceOffTiming(mWhistleTimer);
                }
            }
            else
            {
                mWhistleTimer -= Elapsed;
                if (mWhistleTimer <= 0.0f)
                {
                    mWhistleTimer = 0.0f;
                    WhistledForFaceOff = true;
                    FaceOffMS = GM.GameClockMS;
                    Game.OSDRend.mDisplayFaceOffPrompt = true;
                }
            }
        }

        /// <summary>
        /// True in a face-off when both teams' takers are crouched at the centre. A goalkeeper
        /// taker (a drill side of a lone keeper) keeps to his goal and counts as set: he never
        /// draws, so the other taker wins with his presses.
        /// </summary>
        public bool ReadyForFaceoff()
        {
            GameManager GM = Game.GameMan;
            if (GM.GameState != GameManager.eGameState.FaceOff)
                return false;

            Player Home = GM.HomeTeam.SetPieceTaker;
            Player Away = GM.AwayTeam.SetPieceTaker;
            if (Home == null || Away == null)
                return false;

            return (Home.mState == Player.PlayerState.eFacingOff || Home.mRole == Formation.ePlayerRoles.GoalKeeper) &&
                (Away.mState == Player.PlayerState.eFacingOff || Away.mRole == Formation.ePlayerRoles.GoalKeeper);
        }

        /// <summary>
        /// Outside a face-off play may always go on. In a face-off the ball may be played once the
        /// whistle has gone. With BeforeWhistle the answer is also yes once the takers have been
        /// called down: a taker who moves then has jumped the face-off.
        /// </summary>
        public bool CanITakeSetPiece(bool BeforeWhistle)
        {
            if (Game.GameMan.GameState != GameManager.eGameState.FaceOff)
                return true;

            if (WhistledForFaceOff)
                return true;

            if (BeforeWhistle)
                return mWhistleTimer >= 0.0f;

            return false;
        }

        /// <summary>
        /// Forgets the last face-off.
        /// </summary>
        private void ClearFaceOff()
        {
            WhistledForFaceOff = false;
            mWhistleTimer = -1.0f;
            FaceOffMS = 0;
            FaceOffJumped = false;
            HomeTeamWonFaceOff = false;
            HomeTeamStoppedFOClock = false;
            AwayTeamStoppedFOClock = false;
            HomeFaceOffMS = 0;
            AwayFaceOffMS = 0;
        }

        /// <summary>
        /// The referee starts beside the centre spot.
        /// </summary>
        private void PlaceOfficials()
        {
            Official Ref = mOfficials[0];
            Ref.mPos = Game.PitchRend.CentreSpot;
            Ref.mPos.X += RefDistance;
            Ref.mPos.Z = 0.0f;
            Ref.mVel = Vector3.Zero;
            Ref.mAudioEmitter.Position = Ref.mPos;
            Ref.mAudioEmitter.Velocity = Ref.mVel;
        }

        /// <summary>
        /// The referee runs toward the ball until he is RefDistance from it.
        /// </summary>
        private void MoveReferee(float Elapsed)
        {
            Official Ref = mOfficials[0];
            Ref.mVel = Vector3.Zero;

            if (Elapsed > 0.0f)
            {
                Vector3 ToBall = Game.GameMan.MatchBall.mPos - Ref.mPos;
                ToBall.Z = 0.0f;
                float Dist = ToBall.Length();
                if (Dist > RefDistance)
                {
                    float Speed = Math.Min(RefSpeed, (Dist - RefDistance) / Elapsed);
                    Ref.mVel = ToBall * (Speed / Dist);
                    Ref.mPos += Ref.mVel * Elapsed;
                }
            }

            Ref.mAudioEmitter.Position = Ref.mPos;
            Ref.mAudioEmitter.Velocity = Ref.mVel;
        }
    }
}
