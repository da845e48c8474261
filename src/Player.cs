/*
 * Simulates one lacrosse player per instance. Each frame, Update reads the player's physics body
 * back into a rotation-and-translation matrix, advances the animation, and then either turns pad
 * input into actions (UpdatePlayerControlled through ReadController) or lets the AI choose a
 * target point (UpdateAIControlled); both paths end in a desired move vector, a facing and
 * animation clips. SetPhysForce turns that move vector and the stick direction into forces on two
 * JelloPhysics spring bodies, one for the body and one for the stick. Possession changes in
 * CheckForCatchBall, and MakePass, TakeShot and ThrowGilman fire when an animation event occurs in
 * Update, all writing the shared Game.GameMan ball, team statistics, officials and commentary
 * cues. CreatePhysicsRep must run before Update, which uses both bodies without checking them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using SkinnedModel;
using JelloPhysics;

namespace Lacrosse
{
    /// <summary>
    /// A player reaches other players only through mOurTeam, mOpposition and the match ball in
    /// Game.GameMan. Several methods write into those other players (their target, pick timer,
    /// freeze time, state or animation), so one player's update can change another player's state.
    /// </summary>
    public class Player
    {
        #region structs

        /// <summary>
        /// Snapshot of a position, a second packet position, a velocity, a facing angle and a time
        /// stamp. Three copies are kept; in this class only the constructor and PropagatePosition
        /// touch them, and PropagatePosition copies SimState's position, packet position and angle
        /// into PreviousState and zeroes both velocities.
        /// </summary>
        public struct PlayerNetState
        {
            public Vector3 Pos;
            public Vector3 PacketPos;
            public Vector3 Vel;
            public float   Rot;
            public uint    TimeStamp;
        }
        #endregion
        #region enums
        /// <summary>
        /// Movement and animation mode. FallOver moves eNormal or eFacingOff to eDecked for two
        /// seconds and UpdateDeckedState moves it back; UpdateFaceOffTaker enters eFacingOff when
        /// the taker stands still during a face-off; the substitution states steer BenchUpdate and
        /// UpdateSub. In any state other than eNormal, SetOverlayAccordingToStickPos ignores the
        /// action buttons.
        /// </summary>
        public enum PlayerState
        {
            eNormal,
            eDecked,
            eFacingOff,
            eSubWaitingForPlayer,
            eSubGoingOff,
            eSubComingOn,
            eSubGoingToSeat
        };
        /// <summary>
        /// Each value is a distinct power of two, so several actions can be OR-ed into Actions in
        /// one frame and tested with a bitwise AND. ReadController rebuilds the set from the pad
        /// each frame and UpdateAIControlled clears it, so a bit lasts only for the frame in which
        /// it was set unless something sets it again.
        /// </summary>
        public enum ActionBits
        {
            eAction = 1,
            eChangePlayer = 2,
            eNumptyButton = 4,
            eDefendButton = 8,
            eCutToCrease = 16,
            ePick = 32,
            eSprint = 64,
            eBodyCheck = 128,
            eSaveShot = 256,
            eDiveShot = 512,
            eStutterStep = 1024,
            eSpinMove = 2048,
            eSwimMove = 4096,
            eChargePass = 8192,
            eMakePass = 16384,
            eOneHandedStickCheck = 32768,
            eStickFake = 65536
        };

        /// <summary>
        /// Bones of the 38-bone player skeleton that the renderer attaches kit to.
        /// </summary>
        public enum PlayerBones
        {
            /// <summary>
            /// The value 19 is also the index that GetStickEnd reads from the animation world
            /// transforms, with index 18 as the bone before it.
            /// </summary>
            ebnHead = 6,
            ebnHand_R = 19
        };

        #endregion

        #region statics
        /// <summary>
        /// Scales the move vector whenever the sprint bit is set, in SetMoveVecFromTargetPos for
        /// the AI and in ReadController for humans. Because SetPhysForce multiplies the move vector
        /// by AIForceFactor, a unit move becomes a force of 60 instead of 40 before other factors.
        /// </summary>
        static float SprintBoostMultiplier = 1.5f;
        /// <summary>
        /// SetPhysForce gives the body this damping while the player is decked and NormalDamping
        /// otherwise, resetting it on every call.
        /// </summary>
        static float DeckedDamping =.5f;
        static float NormalDamping = .9f;
        /// <summary>
        /// Force per unit of move vector in SetPhysForce, applied to humans and AI alike. Example:
        /// an mMoveVec of length 1, no penetration or recent hit and a shoe factor of 1.0 give a
        /// force of 40 on the body.
        /// </summary>
        public static float AIForceFactor = 40.0f;
        /// <summary>
        /// Stick forces in SetPhysForce: when holding the ball the full 80 per unit goes to stick
        /// point masses 1 and 2; when not holding it a fifth, 16 per unit, is used.
        /// </summary>
        static float StickFlickForceFactor = 80.0f;
        /// <summary>
        /// Both offsets are used only by GetStickEnd for the long stick: the end point moves a
        /// further 0.5 of the hand-bone segment along it and 0.4 back against the hand's forward
        /// axis.
        /// </summary>
        static float g_LongStickMod = 0.5f;
        static float g_LSM2 = -0.4f;
        #endregion
        /// <summary>
        /// Length of a spin in seconds. The spin angle TwoPi × timer / 0.75, times the spin
        /// direction, sweeps one full turn as the timer runs from 0.75 down to 0.
        /// </summary>
        const float MaxSpinMoveTimer = 0.75f;
        /// <summary>
        /// Length in seconds of a stutter step. SetMoveVecFromAnim holds the special direction
        /// until the timer drops under 0.25 and then blends back toward the input.
        /// </summary>
        const float MaxStutterTimer  = 0.75f;
        public const float LongStickLength = 1.8f;
        public const float StickLength = 1.0f;
        /// <summary>
        /// SetPhysForce places a player directly on its target when out of play and closer than
        /// this, instead of letting the spring body settle.
        /// </summary>
        public const float StickWidth = 0.3f;
        #region classes
        /// <summary>
        /// Per-player tallies; within this class only NumSaves is incremented, by CheckForCatchBall
        /// when the keeper stops a shot.
        /// </summary>
        public class PlayerStats
        {
            public int NumGoals;
            public int NumAssists;
            public int NumSaves;
        }
        
        #endregion

        #region fields
        public int RPI;
        public PlayerStats Stats = new PlayerStats();
        public float CurrentSmoothing = 0;
        public bool RenderDebugHighlight = false;
        /// <summary>
        /// Cleared on every BenchUpdate and on every Update outside the face-off state;
        /// UpdateFaceOffTaker counts human presses and wins the face-off once the count reaches
        /// Game.GameMan.NumFaceOffPressesReq.
        /// </summary>
        public int NumFaceOffPresses = 0; // to make AI suck
        /// <summary>
        /// Set only by PropagatePosition; nothing in this class clears it.
        /// </summary>
        public bool HasHadPositionUpdate = false;
        /// <summary>
        /// Three render position slots, all overwritten with the current location by
        /// PropagatePosition.
        /// </summary>
        public Vector3[] RenderPositions = new Vector3[3];
        public PlayerNetState SimState = new PlayerNetState();
        public PlayerNetState PreviousState = new PlayerNetState();
        public PlayerNetState DisplayState = new PlayerNetState();
        public AnimationPlayer mAnimationPlayer;
        public PlayerState mState = PlayerState.eNormal;
        public Player mComingOnFor = null;
        /// <summary>
        /// Seconds left in the decked state. FallOver sets 2.0, UpdateDeckedState counts it down,
        /// and CalcTimeToBall adds twice the remainder to the time to reach the ball.
        /// </summary>
        public double mStateChangeTimer = 0;
        /// <summary>
        /// Milliseconds the player keeps the ball before the AI acts. Catches and won face-offs set
        /// 500 to 2000, a random spin sets 2000 to 3000, and the AI counts it down by elapsed
        /// milliseconds. AIAssessWithBallOptions does nothing above 1000 and sets 1000 when through
        /// on goal; mBeingForcedToOtherHalf forces it to 0.
        /// </summary>
        public double mHoldBallTimer = 0;
        /// <summary>
        /// Seconds this player spends acting as a pick. UpdatePlayerControlled gives the chosen
        /// teammate 5.0; Update counts it down and sets mBeingAPick while it is still positive;
        /// UpdateAIControlled zeroes it early once the ball is no longer on the side it was on when
        /// the pick was called.
        /// </summary>
        public double mBeingAPickTimer = 0;
        /// <summary>
        /// Set on the chosen teammate when the ball carrier presses the cut action in
        /// UpdatePlayerControlled.
        /// </summary>
        public bool mCuttingToCrease = false;
        /// <summary>
        /// Seconds; CheckForCatchBall sets 1.0 on pickups and interceptions, and Update counts it
        /// down and floors it at 0.
        /// </summary>
        public double mNoPassTimer = 0; // post-possession no passing back
        /// <summary>
        /// Seconds; Update counts it down while positive. FindDefensivePosition reads the team's
        /// nearest player's value: while it is positive that defender aims at the ball itself, and
        /// a stutter step by the carrier cuts it to 0.
        /// </summary>
        public double mPursuitTimer = 0;
        /// <summary>
        /// Milliseconds left off the field. While positive, UpdateSinner walks the player to the
        /// bench and, once there, subtracts elapsed milliseconds only while the game is in play.
        /// The exact value 999.0 is tested in GetBestTeamMateToPassTo, UpdateSinner and
        /// CheckForCatchBall, and drops to 0 when that player gets near the ball or catches it.
        /// JumpFaceOff sets 1000.
        /// </summary>
        public double mSinBinTimer = 0;
        /// <summary>
        /// Seconds; counted down in Update. While positive, UpdatePlayerControlled steers toward
        /// the ball carrier or the nearest opponent, and SetPhysForce skips braking after a recent
        /// contact.
        /// </summary>
        public double mPushTimer = 0;
        /// <summary>
        /// Set on the teammate that AIRunWithBall picks. In the PassingGame mode CheckForCatchBall
        /// then adds to the pass clock and calls SetNextPassGamePassTarget with that player when it
        /// completes the catch.
        /// </summary>
        public bool mNextPassGamePassTarget = false;
        /// <summary>
        /// UpdateSetPieceTaker sets it once the taker stands within 0.5 of its target and faces the
        /// ball within 0.1 radians; nothing in this class clears it.
        /// </summary>
        public bool HasEstablished = false;    // for set pieces

        public Strip S;                         // Team Colour strip for this player
        /// <summary>
        /// Filled for every teammate by SetTeamMatesSpaceFromOppo, ignoring goalkeepers. When no
        /// non-keeper opponent exists the player gets null and 100000, which
        /// GetBestTeamMateToPassTo reads as about 316 units of space.
        /// </summary>
        public Player ClosestOpponent = null;
        public float  ClosestOpponentDistSquared = 0.0f;
        /// <summary>
        /// Cleared at the start of each UpdateAIControlled and set when no non-keeper opponent is
        /// within 4.5 of a point 4 units ahead toward the opposing goal. While it is set,
        /// AIRunWithBall skips passing and ignores nearby opponents when choosing the dribble
        /// target.
        /// </summary>
        bool      AIThroughOnGoal     = false;

        /// <summary>
        /// The three move timers are in seconds, and Update lowers them every frame with no floor,
        /// so they go negative. A new move only starts once its timer is below -3.0, so after a
        /// 0.75 s stutter or spin the player waits another 3 s, 3.75 s from start to next start.
        /// </summary>
        public double mStutterStepTimer = 0;
        public double mSpinMoveTimer = 0;
        public double mSwimMoveTimer = 0;
        /// <summary>
        /// Unit vector from the pick toward the ball carrier at the moment the pick was called.
        /// UpdateAIControlled ends the pick when the direction to the ball turns more than 90
        /// degrees away from it.
        /// </summary>
        public Vector3 OrigPickDirection = new Vector3(0, 0, 1);
        /// <summary>
        /// Carrier velocity captured when the stutter started; FindDefensivePosition uses it to
        /// lead the carrier during the stutter.
        /// </summary>
        public Vector3 mStutterVel = new Vector3(0,0,0);
        /// <summary>
        /// +1 or -1, the sign of the spin angle, chosen by which side of Left the nearest opponent
        /// is on when the spin starts.
        /// </summary>
        private double mSpinMoveDir = 1;

        /// <summary>
        /// Seconds of an active save. A press sets 1.5 only when the value is below -0.9; Update
        /// lowers it and floors it at -1.0. CheckForKeeperCatch widens the reach by 0.25 while it
        /// is positive and narrows it by 0.15 for the half second after. Example: after a press the
        /// save lasts 1.5 s, and the next one can start 0.9 s after that, 2.4 s after the first
        /// press.
        /// </summary>
        public double mSaveTimer = 0;
        /// <summary>
        /// When true, SetMoveVecFromTargetPos keeps full unit speed even within a unit of the
        /// target and SetPhysForce skips its braking step. Set by UpdatePlayerControlled during
        /// play, by FindDefensivePosition while pursuing and by SetPhysForce after a contact during
        /// a push.
        /// </summary>
        public bool DontSlowToTarget = false;

        public double mStickCheckTimer = 0;
        /// <summary>
        /// Read from the team's nearest player in FindDefensivePosition: supporting defenders only
        /// pair up with that player while it is true.
        /// </summary>
        public bool mOnAMission = false;
        /// <summary>
        /// One-frame extra force: SetPhysForce adds it to the movement force and then clears it.
        /// </summary>
        public Vector2 mAddForce = new Vector2(0, 0);
        /// <summary>
        /// While true, an AI carrier loses its through-on-goal flag and its hold timer drops to 0,
        /// so it releases the ball at once.
        /// </summary>
        public bool mBeingForcedToOtherHalf = false;
        public int mRedCard = 0;
        /// <summary>
        /// While set, UpdateAIControlled stops the player's movement, as for the decked and frozen
        /// cases.
        /// </summary>
        public bool mBeingAPick = false;

        /// <summary>
        /// Assigned in the constructor from the home flag; the two always name opposite teams.
        /// </summary>
        public Team mOurTeam = null;
        public Team mOpposition = null;

        /// <summary>
        /// Ratings read in this class include mSpeed, mPower, mShotAccuracy, mPassAccuracy,
        /// mHeading, mWeight, mHeight, mRole and mLeftHanded.
        /// </summary>
        public sPlayerInfo Info = new sPlayerInfo(0, 1.5f, null);

        /// <summary>
        /// Sprint stamina, capped at 1.0 and spent at one unit per second of sprinting; running out
        /// drops it to -0.5, which adds a wait before sprinting again. Update refills 0.15 per
        /// second scaled by the rib-pad factor, and ReadController adds another 0.15 per second
        /// while a human is not sprinting.
        /// </summary>
        public float SprintTimer = 1.0f;

        /// <summary>
        /// Seconds of no movement, no catching and no overlay changes; PlayFaceOff gives the losing
        /// taker 1.0.
        /// </summary>
        public float FreezeTime = 0.0f;

        public Formation.ePlayerRoles mRole = Formation.ePlayerRoles.Forward;

        /// <summary>
        /// Rotation about Z plus translation. Up is the facing direction used in every angle test;
        /// only TurnToFace changes the rotation, and the translation is copied from the physics
        /// body during updates.
        /// </summary>
        private Matrix  mLocation      = Matrix.Identity;

        public Vector4  mBasePos;
        /// <summary>
        /// Bench seat: BenchUpdate walks the player to its Y, then places the player at its X and
        /// Y.
        /// </summary>
        public Vector3  mLineUpPos;
        /// <summary>
        /// Copied from the body's derived velocity each Update with Z forced to 0; it drives the
        /// animation choice, the audio emitter and the catch and defence maths.
        /// </summary>
        public Vector3  mPlayerVel;
        public Vector3  mPlayerAccel;
        public Vector3  mPlayerVelDelta;
        public Vector3  mPlayerLastPos;
        /// <summary>
        /// Where the player wants to be. AI routines, UpdateSub and UpdateSinner write it,
        /// ModifyTargetPosToAvoidCrease bends it around the goals, SetMoveVecFromTargetPos turns it
        /// into mMoveVec, and SetPhysForce brakes as the player nears it.
        /// </summary>
        public Vector3  mTargetPos;
        /// <summary>
        /// Point where the player expects to meet the ball, from FindTimeToIntercept, or the ball
        /// position while holding it; intended receivers run to it and nearest players face it.
        /// </summary>
        public Vector3  mIntersectPos;

        public Vector3  mPreviousNetworkUpdatePos;
        /// <summary>
        /// Offset that GetRenderPos adds to the drawn position in network games; the simulated
        /// location is not changed by it.
        /// </summary>
        public Vector3 mNetworkSmoothVector = new Vector3(0, 0, 0);
        
        /// <summary>
        /// Selects the stick spring shape, the stick-check reach (2.2 instead of 1.5) and the
        /// extended stick end. A change reaches the physics stick only when PhysUpdateStick
        /// rebuilds the body.
        /// </summary>
        public bool LongStick;
        /// <summary>
        /// Unit direction from the player toward the last contact point and the game time in
        /// seconds of that contact, both written by RecordHit.
        /// </summary>
        public Vector3 LastHitDir = new Vector3();
        public double LastContactTime;

        /// <summary>
        /// Body and stick spring bodies, created together by CreatePhysicsRep and removed together
        /// by DestroyPhysicsRep; SetPos moves the stick whenever the body exists, so one must not
        /// exist without the other.
        /// </summary>
        public SpringBody mPhysBody;
        public SpringBody mStickPhysBody;

        public float  mHoldingTimer;
        /// <summary>
        /// Unit 2D direction of the next pass or throw; MakePass uses it directly when there is no
        /// current pass target.
        /// </summary>
        public Vector2 mThrowVec = Vector2.Zero;
        /// <summary>
        /// Unit direction for stutter steps and swim dodges: the facing turned 45 degrees to one
        /// side.
        /// </summary>
        public Vector2 SpecMoveDir;
        /// <summary>
        /// Desired movement this frame: length 1 for a distant target, shorter near it, and up to
        /// 1.5 with sprint. SetPhysForce scales it into a force.
        /// </summary>
        public Vector2 mMoveVec;
        /// <summary>
        /// Stick direction: the human's throw stick, or for the AI the direction to a ball in check
        /// range. mLastKickVec holds last frame's value for smoothing in ReadController, and
        /// mSmoothedKickVec is the mix SetPhysForce uses.
        /// </summary>
        public Vector2 mKickVec;
        public Vector2 mLastKickVec;
        public Vector2 mSmoothedKickVec;

        public int Actions = 0;

        /// <summary>
        /// True for the home team; chooses team, kit, physics materials and which face-off fields
        /// are written.
        /// </summary>
        public bool mHome = false;
        /// <summary>
        /// True when the attacking direction is toward larger Y, as the shot, set-piece and
        /// goalkeeping code assumes when it tests the sign of Y.
        /// </summary>
        public bool mShootingUp = false;
        /// <summary>
        /// Index into Game.GameMan.Controllers, or -1 for the AI. Any other value sends Update
        /// through UpdatePlayerControlled except at half and full time.
        /// </summary>
        public int mPlayerControlled = -1;
        public float mPlayerControlledTime = 0;
        public PlayerRenderInfo PI = new PlayerRenderInfo();
        public AudioEmitter mAudioEmitter = new AudioEmitter();
        public Cue KickCue;
        public float mTempValue;
        /// <summary>
        /// Seconds to reach the ball from CalcTimeToBall: 0 while holding it and 1000 while
        /// sin-binned or substituting out.
        /// </summary>
        public float mTimeToBall = 1.0f;

        // naughty...
        public Texture2D mShirtNumTex;
        public Texture2D mNameTex;

        private bool DisableKeepers;
        /// <summary>
        /// FindBestPassTarget only accepts a score above this. A teammate ahead scores 120 ×
        /// (cosine to facing + 0.6), so it must be within about 110 degrees of the facing; one
        /// behind scores 30 × (cosine + 0.6) and needs a cosine above 0.4.
        /// </summary>
        private float minbestpasseval = 30.0f;
        /// <summary>
        /// Multiplies the GetPassStrengthGivenDistance result in MakePass.
        /// </summary>
        private float g_PassMod = 1.25f;
        /// <summary>
        /// Extra upward shot speed per unit of distance beyond 5 in TakeShot.
        /// </summary>
        private float elevFactor = 0.6f;

        #endregion
        #region Ball Interface
        /// <summary>
        /// Holding needs both a held ball state and this player as holder; a stale holder reference
        /// on a loose ball does not count.
        /// </summary>
        public bool IHaveTheBall()
        {
            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld &&
                Game.GameMan.MatchBall.mHeldBy == this)
                return true;
            return false;
        }

        #endregion

        #region Location Interface
        // This information is fairly time-critical, so pepple 
        // have written in here, too
        public Vector3 GetPos()
        {
            return(mLocation.Translation);
        }
        public Vector3 GetUp()
        {
            return(mLocation.Up);
        }
        public Matrix GetLocation()
        {
            return (mLocation);
        }
        /// <summary>
        /// Replaces the whole matrix but leaves the physics bodies alone, so the next update that
        /// reads the body position pulls the translation back.
        /// </summary>
        public void SetLocation(Matrix Mat)
        {
            mLocation = Mat;
        }
        /// <summary>
        /// Writes only X and Y, keeping Z and the rotation. Both bodies are placed at the point
        /// with angle 0 and unit scale, which puts their point masses back into the base shape;
        /// ResetAnyPenetrated and UpdateDeckedState pass the current position for exactly that.
        /// Only mPhysBody is tested before the stick is moved too.
        /// </summary>
        public void SetPos(float x, float y)
        {
            mLocation.M41 = x; mLocation.M42 = y;
            // set phys 
            if (mPhysBody != null)
            {
                mPhysBody.setPositionAngle(new Vector2(x, y), 0, 
                    new Vector2(1.0f, 1.0f));
                mStickPhysBody.setPositionAngle(new Vector2(x, y), 0,
                    new Vector2(1.0f, 1.0f));
            }
        }

        /// <summary>
        /// Makes every stored position agree with the current location: all render slots get
        /// GetPos, PreviousState takes SimState's position, packet position and angle, and
        /// mPlayerVel and both state velocities become zero.
        /// </summary>
        public void PropagatePosition()
        {
            HasHadPositionUpdate = true;
            for (int i = 0; i < RenderPositions.Length; i++)
            {
                RenderPositions[i] = GetPos();
            }

            PreviousState.Pos = SimState.Pos;
            PreviousState.Rot = SimState.Rot;
            PreviousState.PacketPos = SimState.PacketPos;

            mPlayerVel = PreviousState.Vel = SimState.Vel = Vector3.Zero;
        }

        /// <summary>
        /// Z is always 0. In network games the smoothing offset is added, so the drawn position can
        /// differ from the simulated one by mNetworkSmoothVector.
        /// </summary>
        public Vector3 GetRenderPos()
        {
            if (Game.GameMan.NetworkGame)
            {
                return new Vector3(mLocation.M41 + mNetworkSmoothVector.X, mLocation.M42 + mNetworkSmoothVector.Y, 0);
            }

            return new Vector3(mLocation.M41, mLocation.M42, 0);
        }

        #endregion

        #region Init
        /// <summary>
        /// Needs the Game.GameMan teams and kit indices and the Game.PlayerRend clips to exist. No
        /// physics bodies are made here; CreatePhysicsRep must be called before Update.
        /// </summary>
        public Player(bool home)
        {
            SimState.TimeStamp = 0;
            PreviousState.TimeStamp = 0;
            mHome = home;
            if (home)
            {
                mOurTeam = Game.GameMan.HomeTeam;
                mOpposition = Game.GameMan.AwayTeam;
                S = Game.GameMan.HomeTeam.TeamDefinition.Kits[Game.GameMan.HomeTeamKit];
            }
            else
            {
                mOurTeam = Game.GameMan.AwayTeam;
                mOpposition = Game.GameMan.HomeTeam;
                S = Game.GameMan.AwayTeam.TeamDefinition.Kits[Game.GameMan.AwayTeamKit];
            }
            // Copied once at construction; a later change to the team's flag is not seen by this
            // player.
            mShootingUp = mOurTeam.mShootingUp;

            mPlayerControlled = -1;
            mPlayerVel = Vector3.Zero;
            mTargetPos = Vector3.Zero;
            mPreviousNetworkUpdatePos = Vector3.Zero;

            mAnimationPlayer = new AnimationPlayer(Game.PlayerRend.AnimSD[0]);
            mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], false, false);
        }

        /// <summary>
        /// Removes the current stick body and builds a new one, so a changed LongStick gets the
        /// matching shape; the new stick starts at the player's position with angle 0.
        /// </summary>
        public void PhysUpdateStick()
        {
            Game.GameMan.mWorld.removeBody(mStickPhysBody);

            CreatePhysicsStickRep();
        }

        /// <summary>
        /// The shape comes from LongStick. Internal springs between point masses 0–2 and 1–3 cross
        /// the outline, and the edge springs get stiffness 400 with no damping.
        /// </summary>
        private void CreatePhysicsStickRep()
        {
            if (LongStick)
            {
                mStickPhysBody = new SpringBody(Game.GameMan.mWorld, Game.GameMan.mLongShape,
                    1, 300, 10, new Vector2(0, 0), 0, new Vector2(1, 1), false);
            }
            else
            {
                mStickPhysBody = new SpringBody(Game.GameMan.mWorld, Game.GameMan.mStickShape,
                    1, 300, 10, new Vector2(0, 0), 0, new Vector2(1, 1), false);
            }

            mStickPhysBody.VelocityDamping = Player.NormalDamping;
            mStickPhysBody.ObjectTag = this;

            if (mHome)
            {
                mStickPhysBody.Material = Game.GameMan.HomeTeamStickMaterial;
            }
            else
            {
                mStickPhysBody.Material = Game.GameMan.AwayTeamStickMaterial;
            }

            mStickPhysBody.setEdgeSpringConstants(400, 0);
            mStickPhysBody.addInternalSpring(0, 2, 400, 50);
            mStickPhysBody.addInternalSpring(1, 3, 400, 50);

            mStickPhysBody.setPositionAngle(new Vector2(GetPos().X, GetPos().Y), 0.0f,
                new Vector2(1.0f, 1.0f));
        }
        /// <summary>
        /// With both references null afterwards, SetPos skips its physics step.
        /// </summary>
        public void DestroyPhysicsRep()
        {
            Game.GameMan.mWorld.removeBody(mStickPhysBody);
            Game.GameMan.mWorld.removeBody(mPhysBody);
            mPhysBody = null;
            mStickPhysBody = null;
        }
        /// <summary>
        /// Builds the body, then settles LongStick before CreatePhysicsStickRep so the stick
        /// matches: in DodgeFromX the team in possession gets short sticks and the other long ones,
        /// indoor games always use short sticks, and other modes keep the current value.
        /// </summary>
        public void CreatePhysicsRep()
        {
            mPhysBody = new SpringBody(Game.GameMan.mWorld, Game.GameMan.mPlayerShape,
                1, 300, 10, new Vector2(0, 0), 0, new Vector2(1, 1), false);

            mPhysBody.VelocityDamping = Player.NormalDamping;
            mPhysBody.ObjectTag = this;

            // Springs between point masses three apart (0–3, 1–4, 2–5) cross the body outline.
            mPhysBody.addInternalSpring(0, 3, 400, 50);
            mPhysBody.addInternalSpring(1, 4, 400, 50);
            mPhysBody.addInternalSpring(2, 5, 400, 50);

            mPhysBody.setEdgeSpringConstants(400, 0);

            // Goalkeepers get their own material per team; everyone else uses the team body
            // material.
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                if (mHome)
                {
                    mPhysBody.Material = Game.GameMan.HomeGKPhysMaterial;
                }
                else
                {
                    mPhysBody.Material = Game.GameMan.AwayGKPhysMaterial;
                }
            }
            else
            {
                if (mHome)
                {
                    mPhysBody.Material = Game.GameMan.HomeTeamBodyMaterial;
                }
                else
                {
                    mPhysBody.Material = Game.GameMan.AwayTeamBodyMaterial;
                }
            }

            if (Game.GameMan.GameType == GameManager.eGameTypes.DodgeFromX)
            {
                if (mHome == Game.GameMan.HomeTeamPossesion)
                {
                    LongStick = false;
                }
                else
                {
                    LongStick = true;
                }
            }
            else if (Game.GameMan.IndoorGame)
            {
                LongStick = false;
            }

            CreatePhysicsStickRep();

        }
        /// <summary>
        /// Stamps the contact time that SetPhysForce (0.25 s window) and CheckForCatchBall (fumble
        /// chance) compare against, and stores the unit direction toward the hit point.
        /// </summary>
        public void RecordHit(ref Vector2 HitPt)
        {
            LastContactTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            Vector3 HP = new Vector3(HitPt, 0.0f);
            LastHitDir = HP - GetPos();
            GameManager.SafeNormalize(ref LastHitDir);
        }

        private void ResetAnyPenetrated()
        {
            // do this because of a wacky case including three players
            // where p1 goes into p2 and pushes it into p3
            foreach (Player PTest in mOurTeam.mPlayers)
            {
                // Each penetrated player on both teams, this one included, is placed back at its
                // current position through SetPos.
                if (PTest.mPhysBody.Penetrated)
                    PTest.SetPos(PTest.GetPos().X, PTest.GetPos().Y);
            }
            foreach (Player PTest in mOpposition.mPlayers)
            {
                if (PTest.mPhysBody.Penetrated)
                    PTest.SetPos(PTest.GetPos().X, PTest.GetPos().Y);
            }
        }

        /// <summary>
        /// Ignored unless the player is in normal play or facing off, so a decked or substituting
        /// player cannot fall again. The fall clip follows where the other player is relative to
        /// the facing: mostly ahead (cosine above 0.5) plays eFallBack, mostly behind plays
        /// eFallFront, and otherwise the side comes from the Left axis, an opponent on the right
        /// giving eFallLeft.
        /// </summary>
        public void FallOver(Vector3 OtherPlayerPos)
        {
            if (mState != Player.PlayerState.eNormal &&
                mState != PlayerState.eFacingOff)
                return;

            mState = Player.PlayerState.eDecked;
            // Two seconds on the floor; UpdateDeckedState counts this down.
            mStateChangeTimer = 2.0f;

            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld &&
                Game.GameMan.MatchBall.mHeldBy == this)
            {
                // A carrier who falls loses the ball through DropBall's random throw.
                DropBall();
            }

            Vector3 PosDiff  = OtherPlayerPos - GetPos();
            GameManager.SafeNormalize(ref PosDiff);

            float Dot = Vector3.Dot(PosDiff, mLocation.Up);
            if (Dot > 0.5f)
                mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFallBack], true, false);
            else if (Dot < -0.5f)
                mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFallFront], true, false);
            else
            {
                Dot = Vector3.Dot(PosDiff, mLocation.Left);
                if (Dot < 0.0f)
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFallLeft], true, false);
                else
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFallRight], true, false);
            }

            mAnimationPlayer.FadeOverTime = 0.1f;
        }

        /// <summary>
        /// Drives players off the field. No forces are used: positions move directly through SetPos
        /// by fixed steps per call, not scaled by frame time. The animation is still advanced and
        /// posed as in Update.
        /// </summary>
        public void BenchUpdate()
        {
            NumFaceOffPresses = 0;

            // Coming on: once the climb clip is within 0.1 s of its end the player steps 1.3 onto
            // the field in +X and goes idle.
            if (mState == PlayerState.eSubComingOn)
            {
                if (mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eClimbWall])
                {
                    if (mAnimationPlayer.CurrentTime.TotalSeconds >
                        mAnimationPlayer.CurrentClip.Duration.TotalSeconds - 0.1f)
                    {
                        SetPos(GetPos().X+1.3f, GetPos().Y);
                        mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], false, false);
                    }
                }
            }
            else if (mState == PlayerState.eSubGoingToSeat)
            {
                // Going to the seat: walks 0.1 per call along Y toward the seat row, facing the
                // way it walks. Within 0.5 it turns to -X, starts the climb and returns to
                // eNormal, so later calls use the last branch. Example: from 3.0 away it takes
                // about 25 calls.
                float PosDiff = GetPos().Y - mLineUpPos.Y;
                if (Math.Abs(PosDiff) < 0.5f)
                {
                    mState = PlayerState.eNormal;
                    Vector3 InDir = new Vector3(-1.0f, 0, 0);
                    TurnToFace(InDir, 0.2f);
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eClimbWall], true, false);
                }
                else
                {
                    if (mAnimationPlayer.CurrentClip != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eRun])
                    {
                        mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eRun], true, false);
                    }
                    if (PosDiff < 0.0f)
                    {
                        Vector3 InDir = new Vector3(0, 1.0f, 0);
                        TurnToFace(InDir, 0.2f);
                        SetPos(GetPos().X, GetPos().Y + 0.1f);
                    }
                    else
                    {
                        Vector3 InDir = new Vector3(0, -1.0f, 0);
                        TurnToFace(InDir, 0.2f);
                        SetPos(GetPos().X, GetPos().Y - 0.1f);
                    }
                }
            }
            else
            {
                // Seated or climbing: near the end of the climb the player is put on the seat
                // facing +X with the sitting clip and no overlay; during the first 0.5 s of the
                // climb it faces -X; with any other clip it stays pinned to the seat facing +X.
                if (mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eClimbWall])
                {
                    if (mAnimationPlayer.CurrentTime.TotalSeconds >
                        mAnimationPlayer.CurrentClip.Duration.TotalSeconds - 0.1f)
                    {
                        Vector3 InDir = new Vector3(1.0f, 0, 0);
                        TurnToFace(InDir, 0.2f);
                        SetPos(mLineUpPos.X, mLineUpPos.Y);
                        mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eSitIdle], false, false);
                        mAnimationPlayer.StopOverlay();
                    }
                    else if (mAnimationPlayer.CurrentTime.TotalSeconds < 0.5f)
                    {
                        Vector3 InDir = new Vector3(-1.0f, 0, 0);
                        TurnToFace(InDir, 0.2f);
                    }
                }
                else
                {
                    Vector3 InDir = new Vector3(1.0f, 0, 0);
                    TurnToFace(InDir, 0.2f);
                    SetPos(mLineUpPos.X, mLineUpPos.Y);
                }
            }


            TimeSpan delta = new TimeSpan(Game.CurrentGameTime.ElapsedGameTime.Ticks);
            mAnimationPlayer.UpdateTimers(delta, Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);

            Matrix WorldTransform = new Matrix();

            // Model scale is 8 × weight across and 8 × height / 1.8 up, so a height of 1.8 gives
            // the same vertical scale as a weight of 1.
            Matrix SR = Matrix.CreateScale(8 * Info.mWeight, 8 * Info.mWeight,
                8 * Info.mHeight / 1.8f);

            // With XNA's row-vector order the half turn about Z applies first in model space, then
            // the scale, then the player's location.
            Matrix.Multiply(ref SR, ref mLocation, out WorldTransform);

            Matrix RotZ = Matrix.CreateRotationZ(MathHelper.Pi);
            Matrix.Multiply(ref RotZ, ref WorldTransform, out WorldTransform);

            mAnimationPlayer.Update(ref WorldTransform);
        }

        /// <summary>
        /// Per-frame step. Animation timers advance before the event check so a release fires in
        /// the frame its event occurs; mLastKickVec is saved before the control update so smoothing
        /// compares with last frame; the control update writes mMoveVec and the location; the pose
        /// is built last from the final location.
        /// </summary>
        public void Update()
        {
            // A NaN position ends the update with an exception; the same guard follows each later
            // stage that can move the player.
            if (float.IsNaN(GetPos().X))
                throw new InvalidProgramException("Nan in player update (pos)");

            // damp any weird sticby things up
            int Count = mStickPhysBody.PointMassCount;
            // The test is on squared speed, so 1600 means a speed of 40. One point over the limit
            // is enough to place the whole stick back on the player at angle 0, and the scan stops
            // there.
            for (int i = 0; i < Count; i++)
            {
                if (mStickPhysBody.getPointMass(i).Velocity.LengthSquared() > 1600.0f)
                {
                    mStickPhysBody.setPositionAngle(
                        new Vector2(mLocation.M41, mLocation.M42), 0.0f,
                        new Vector2(1, 1));
                    break;
                }
            }
            
            TimeSpan delta = new TimeSpan(Game.CurrentGameTime.ElapsedGameTime.Ticks);

            // A body stuck in another has a 10% chance each update to fall over, aimed at the
            // world origin, and then every penetrated player is placed back at its position. At 60
            // updates per second that ends a penetration after about a sixth of a second on
            // average.
            if (mPhysBody.Penetrated)
            {
                if (Game.GameMan.SetPieceRand.NextDouble() < 0.1f)
                {
                    FallOver(Vector3.Zero);
                    mPhysBody.Penetrated = false;
                    ResetAnyPenetrated();
                }
            }

            mAnimationPlayer.UpdateTimers(delta, Game.CurrentGameTime.ElapsedGameTime.TotalSeconds);

            // The ball leaves the stick only here, on an animation event. The overlay is checked
            // before the base clip: the pass clip calls MakePass, and any clip with flag bit 16
            // (the bit PlayingAShootingAnim tests) calls TakeShot, or ThrowGilman while the swim
            // timer is still positive.
            if ((mAnimationPlayer.Overlay != null && mAnimationPlayer.Overlay.EventOccured) ||
                mAnimationPlayer.current.EventOccured)
            {
                // Events on a player without the ball do nothing, so an interrupted release cannot
                // throw a ball someone else now holds.
                if (IHaveTheBall())
                {
                    if (mAnimationPlayer.CurrentOverlay != null)
                    {
                        if (mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
                        {
                            MakePass();
                        }
                        else if (((int)mAnimationPlayer.CurrentOverlay.Flags & 16) > 0)
                        {
                            if (mSwimMoveTimer <= 0)
                                TakeShot();
                            else
                                ThrowGilman();
                        }
                    }
                    else if (mAnimationPlayer.current.ClipValue == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
                    {
                        MakePass();
                    }
                    else if (((int)mAnimationPlayer.current.ClipValue.Flags & 16) > 0)
                    {
                        if (mSwimMoveTimer <= 0)
                            TakeShot();
                        else
                            ThrowGilman();
                    }
                }
            }

            // The emitter follows the player so the kick cue can be placed in 3D.
            mAudioEmitter.Position = GetPos();
            mAudioEmitter.Velocity = mPlayerVel;

            // Saved before the control update; ReadController and the smoothing below compare the
            // new stick value with this one.
            mLastKickVec = mKickVec;

            // try to get commentator to comment
            if (IHaveTheBall() && (Actions & (int)ActionBits.eSprint) > 0)
            {
                // SprintTimer falls through the 0.5 to 0.45 band after 0.5 to 0.55 s of sprinting
                // from full, so this gives one chance at the cue per sprint; CanIPlayCommentary
                // decides whether it plays.
                if (SprintTimer > 0.45f && SprintTimer < 0.5f &&
                    Game.GameMan.CanIPlayCommentary(0.05f) && Game.GameMan.GameState == GameManager.eGameState.InPlay)
                {
                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("SprintingWithBall");
                    Game.GameMan.CommentaryCue.Play();
                }
            }

            // Refill of 0.15 per second times the rib-pad factor, capped at 1. Example: with a
            // factor of 1.0 it takes 10 s to climb from the -0.5 penalty back to full.
            SprintTimer += ((float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.15f) * UpgradeFactor(Equipment.EquipmentType.eRibPads);
            if (SprintTimer > 1.0f)
                SprintTimer = 1.0f;

            mNoPassTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            if (mNoPassTimer < 0.0f)
                mNoPassTimer = 0.0f;

            // mBeingAPick is raised here while the timer still runs.
            mBeingAPickTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            if (mBeingAPickTimer < 0.0f)
            {
                mBeingAPickTimer = 0.0f;
            }
            else
            {
                mBeingAPick = true;
            }

            // The physics body's derived velocity is the measured speed; the animation choice and
            // audio read this copy.
            mPlayerVel.X = mPhysBody.DerivedVelocity.X;
            mPlayerVel.Y = mPhysBody.DerivedVelocity.Y;
            mPlayerVel.Z = 0.0f;

            // The floor at -1.0 bounds the recovery window: a new save needs the timer below -0.9.
            mSaveTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            if (mSaveTimer < -1.0f)
                mSaveTimer = -1.0f;

            // The old values give edge detection: each cue plays only on the frame its timer drops
            // through 0.25, 0.5 s into a stutter or spin and 0.55 s into a swim, and only while
            // this player holds the ball in play.
            double OldStutterTimer = mStutterStepTimer;
            double OldSwimTimer = mSwimMoveTimer;
            double OldSpinMoveTimer = mSpinMoveTimer;
            mStutterStepTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            mSpinMoveTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            mSwimMoveTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;

            if (IHaveTheBall() && Game.GameMan.GameState == GameManager.eGameState.InPlay && 
                    Game.GameMan.CanIPlayCommentary(0.05f))
            {

                if (mSpinMoveTimer < 0.25f && OldSpinMoveTimer >= 0.25f)
                {
                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("SpinMove");
                    Game.GameMan.CommentaryCue.Play();
                }
                if (mSwimMoveTimer < 0.25f && OldSwimTimer >= 0.25f)
                {
                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("SwimMove");
                    Game.GameMan.CommentaryCue.Play();
                }
                if (mStutterStepTimer < 0.25f && OldStutterTimer >= 0.25f)
                {
                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("SplitDodge");
                    Game.GameMan.CommentaryCue.Play();
                }
            }

            if (mPursuitTimer > 0.0f)
            {
                mPursuitTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }

            if (mPushTimer > 0.0f)
                mPushTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;

            if (Game.GameMan.GameState != GameManager.eGameState.FaceOff)
                NumFaceOffPresses = 0;

            // At half and full time even controlled players go through the AI path.
            if (mPlayerControlled != -1 && 
                Game.GameMan.GameState != GameManager.eGameState.HalfTime && 
                Game.GameMan.GameState != GameManager.eGameState.FullTime)
            {
                UpdatePlayerControlled();
            }
            else
            {
                UpdateAIControlled();
            }

            // A 1:7 mix of this frame's stick value and last frame's. A stick held steady reaches
            // its full value one frame after it stops changing; a jump from 0 to 1 shows as 0.125
            // on the first frame. SetPhysForce uses the result for stick checks.
            mSmoothedKickVec.X = (mKickVec.X + mLastKickVec.X*7) / 8.0f;
            mSmoothedKickVec.Y = (mKickVec.Y + mLastKickVec.Y*7) / 8.0f;

            if (float.IsNaN(GetPos().X))
                throw new InvalidProgramException("Nan in player update (pos)");

            Matrix WorldTransform = new Matrix();
            Matrix SR = Matrix.CreateScale(8 * Info.mWeight, 8 * Info.mWeight,
                8 * Info.mHeight / 1.8f);
            Matrix.Multiply(ref SR, ref mLocation, out WorldTransform);

            Matrix RotZ = Matrix.CreateRotationZ(MathHelper.Pi);
            Matrix.Multiply(ref RotZ, ref WorldTransform, out WorldTransform);

            mAnimationPlayer.Update(ref WorldTransform);
        }
        /// <summary>
        /// Estimates the seconds a runner at the given speed needs to reach the ball and stores the
        /// meeting point in mIntersectPos. Only flat distance and flat ball velocity enter the
        /// maths, the ball's speed is counted at 70%, and a ball still above 2.7 at the meeting
        /// time is met where it comes down below that height instead. actualspeedreq just receives
        /// the speed.
        /// </summary>
        public float FindTimeToIntercept(float speed, ref float actualspeedreq)
        {
            float Time = 0f;

            {
                Vector3 DistVector = GetPos() - Game.GameMan.MatchBall.mPos;
                DistVector.Z = 0.0f;
                float Dist = DistVector.Length();
                Vector3 BallVel = Game.GameMan.MatchBall.mVel;
                BallVel.Z = 0.0f;
                float BallSpeed = BallVel.Length();

                if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld)
                    BallSpeed = 0.0f;

                // The 0.001 factor puts this in the same unit as the times below;
                // GetBallPosnAtTime later receives it multiplied back by 1000.
                float InAirTime = 0.001f * Game.GameMan.MatchBall.GetTimeUntilBallIsBelowHeight(2.7f);

                actualspeedreq = speed;

                // A still or held ball (flat speed under 0.2), or a runner already on it, is
                // simply run at. Example: 12 away at speed 8 takes 1.5 s.
                if (BallSpeed < 0.2f || Dist < 0.01f)
                {
                    mIntersectPos = Game.GameMan.MatchBall.mPos;
                    mIntersectPos.Z = 0.0f;
                    Time = Dist / speed;
                    if (float.IsNaN(Time))
                        throw new InvalidProgramException("NaN in intercept calculation");
                    return (Time);
                }

                // Both vectors become unit length, so Dot is the cosine between the ball's flight
                // and the line from ball to runner: 1 when the ball comes straight at the runner,
                // -1 when it goes straight away.
                BallVel /= BallSpeed;
                DistVector /= Dist;

                float Dot = Vector3.Dot(DistVector, BallVel);


                BallSpeed *= 0.7f;

                // CPVLength equals |Dot|, the share of the ball's motion along the ball-to-runner
                // line; CBVLength is the rest, so BallRunSpeed counts the ball's speed as sideways
                // drift.
                Vector3 CPV = BallVel * Dot; // component ball in player direction
                float CPVLength = CPV.Length();
                float CBVLength = (1.0f - CPVLength);
                float BallRunSpeed = CBVLength * BallSpeed;

                // Quadratic A t² + B t + C = 0 for the gap closing to zero: C is the distance, B
                // the closing speed (the ball's speed along the line, toward the runner or away
                // from it when Dot is negative, plus the runner's speed net of sideways drift),
                // and A a slowing term of a quarter of the ball speed.
                float Accel = -0.5f * BallSpeed;
                float A = 0.5f * Accel;
                float B = -CPVLength * BallSpeed - (speed - BallRunSpeed);

                if (Dot < 0.0f)
                    B = +CPVLength * BallSpeed - (speed - BallRunSpeed);
                float C = Dist;

                // A is negative and C positive, so B² − 4AC exceeds B² and the two roots have
                // opposite signs; the positive one is the meeting time. Example: ball 20 away
                // coming straight in at 10 (7 after scaling), runner at 8: A = -1.75, B = -15, C =
                // 20, giving t ≈ 1.17 s.
                float BBM4AC = B * B - 4.0f * A * C;

                if (BBM4AC > 0.0f)
                {
                    float t1 = (-B + (float)Math.Sqrt(BBM4AC)) / (2.0f * A);
                    float t2 = (-B - (float)Math.Sqrt(BBM4AC)) / (2.0f * A);

                    float t = float.MaxValue;
                    if (t1 < t && t1 > 0.0f)
                        t = t1;
                    if (t2 < t && t2 > 0.0f)
                        t = t2;

                    if (t != float.MaxValue)
                    {
                        // The meeting point is extrapolated along the full 3D ball velocity for
                        // 90% of t, with Z clamped at the ground.
                        mIntersectPos = Game.GameMan.MatchBall.mPos + t*0.9f*Game.GameMan.MatchBall.mVel;
                        if (mIntersectPos.Z < 0.0f)
                            mIntersectPos.Z = 0.0f;
                        // Ball still above 2.7 at that time: the point where it comes down is used
                        // and t becomes the straight-line distance over speed.
                        if (t < InAirTime)
                        {
                            Game.GameMan.MatchBall.GetBallPosnAtTime(InAirTime * 1000.0f, ref mIntersectPos);

                            DistVector = GetPos() - mIntersectPos;
                            t = DistVector.Length() / speed;
                        }

                        if (float.IsNaN(t))
                            throw new InvalidProgramException("NaN in intercept calculation");

                        return (t);
                    }
               }

                // Straight-line estimate: closing speed a is the runner's speed minus sideways
                // drift, plus or minus the along-line ball speed. Below -0.2 the runner cannot
                // close, and 15 s with the ball's present spot is returned; otherwise the 0.5
                // added below keeps the divisor at least 0.3.
                float a = speed - BallRunSpeed;
                if (Vector3.Dot(DistVector, BallVel) < 0.0f)
                    a -= CPVLength * BallSpeed;
                else
                    a += CPVLength * BallSpeed;

                if (a < -0.2f)
                {
                    mIntersectPos = Game.GameMan.MatchBall.mPos;
                    mIntersectPos.Z = 0.0f;
                    return (15.0f);
                }

                Time = Dist / (a + 0.5f);
                                    
                mIntersectPos = Game.GameMan.MatchBall.mPos + Time * Game.GameMan.MatchBall.mVel;
                mIntersectPos.Z = 0.0f;

                if (Time < InAirTime)
                {
                    Game.GameMan.MatchBall.GetBallPosnAtTime(InAirTime * 1000.0f, ref mIntersectPos);
                }

                if (float.IsNaN(Time))
                    throw new InvalidProgramException("NaN in intercept calculation");
            }
            return(Time);
        }
        /// <summary>
        /// Clamps each axis to 0..WorldDims on its own, so a target off a corner lands on that
        /// corner.
        /// </summary>
        public void ClampTargetPosToPitch()
        {
            if (mTargetPos.X < 0)
                mTargetPos.X = 0;
            if (mTargetPos.X > Game.PitchRend.WorldDims.X)
                mTargetPos.X = Game.PitchRend.WorldDims.X;
            if (mTargetPos.Y < 0)
                mTargetPos.Y = 0;
            if (mTargetPos.Y > Game.PitchRend.WorldDims.Y)
                mTargetPos.Y = Game.PitchRend.WorldDims.Y;
        }
        public void ClampIntersectPosToPitch()
        {
            if (mIntersectPos.X < 0)
                mIntersectPos.X = 0;
            if (mIntersectPos.X > Game.PitchRend.WorldDims.X)
                mIntersectPos.X = Game.PitchRend.WorldDims.X;
            if (mIntersectPos.Y < 0)
                mIntersectPos.Y = 0;
            if (mIntersectPos.Y > Game.PitchRend.WorldDims.Y)
                mIntersectPos.Y = Game.PitchRend.WorldDims.Y;
        }
        private float GetLengthOfTimeForGoalieToHoldBall()
        {
            if (mOurTeam.TeamScore > mOpposition.TeamScore)
                return 4.0f;

            if (mOurTeam.TeamScore == mOpposition.TeamScore)
            {
                // compare team ratings
                float Pt = mOurTeam.TeamDefinition.StarRating - mOpposition.TeamDefinition.StarRating;
                if (mHome)
                    Pt += 1.0f;
                if (Pt < 0.0f)
                    return 4.0f;
                return(1.0f + 2.0f*(float)Game.GameMan.SetPieceRand.NextDouble());
            }
            return 0.25f + 0.5f*(float)Game.GameMan.SetPieceRand.NextDouble();
        }
        /// <summary>
        /// Scores teammates by their space and returns the best, or null. Candidates must be 4 to
        /// 25 away and either no more than 7 further from the opposing goal than the passer or
        /// within 32 of it. A score starts as the distance to the teammate's closest opponent, and
        /// anything above -5 can win.
        /// </summary>
        private Player GetBestTeamMateToPassTo()
        {
            Vector3 OppGoalDist = mOpposition.mOurGoal - GetPos();
            float OurGoalDistLength = OppGoalDist.Length();
            float BestPassEval = -5.0f;
            Player BestPassTarget = null;
            foreach (Player P in mOurTeam.mPlayers)
            {
                if (P != this)
                {
                    OppGoalDist = mOpposition.mOurGoal - P.GetPos();
                    float TOurGoalDistLength = OppGoalDist.Length();

                    // Don't give the ball way from the goal 
                    // unless it's way closer to their
                    // than ourselves.
                    if (TOurGoalDistLength < OurGoalDistLength + 7.0f ||
                        TOurGoalDistLength < (25.0f + 7.0f))
                    {

                        Vector3 Diff = GetPos() - P.GetPos();
                        float TestDist = Diff.LengthSquared();
                        if (TestDist > 16.0f && 
                            TestDist < 625.0f)
                        {
                            // With no closest opponent the adjustments below are skipped and the
                            // raw figure, about 316 from the 100000 default, stands.
                            float theirdistfromme = (float)Math.Sqrt(P.ClosestOpponentDistSquared);

                            // current spot in play
                            if (P.ClosestOpponent != null)
                            {
                                // check their tacking things
                                Vector3 g = P.ClosestOpponent.GetPos() - P.GetPos();
                                Vector3 g1 = (GetPos() - P.GetPos());
                                GameManager.SafeNormalize(ref g);
                                GameManager.SafeNormalize(ref g1);
                                // cosTheta maps the angle between "toward the opponent" and
                                // "toward the passer" from 0 (opponent on the passer's side) to 1
                                // (opponent behind). When distance × (1 − cosTheta) is under 7 the
                                // space is scaled by cosTheta. Example: an opponent 6 away
                                // straight between them scores 0; one 6 away straight behind keeps
                                // 6.
                                float cosTheta = 1.0f - (1.0f + Vector3.Dot(g1, g)) * 0.5f;
                                if ((theirdistfromme * (1.0f - cosTheta)) < 7.0f)
                                    theirdistfromme *= cosTheta;

                                // Players on their way back from the sin bin (exactly 999.0) or
                                // coming off as substitutes keep only 1% or 2% of their space.
                                if (P.mSinBinTimer == 999.0)
                                    theirdistfromme *= 0.01f;
                                if (P.mState == PlayerState.eSubGoingOff)
                                    theirdistfromme *= 0.02f;

                                // Within 40 of the goal, defenders and keepers count two thirds of
                                // their space.
                                if (OurGoalDistLength < 40.0f && P.IsDefenderOrGoalKeeper())
                                {
                                    theirdistfromme *= 0.66f;
                                }

                                // A teammate further from the goal than the passer and more than
                                // 32 away loses the extra distance from its score.
                                float Diff2 = OurGoalDistLength - TOurGoalDistLength;
                                if (Diff2 < 0 && TOurGoalDistLength > 32.0f)
                                    theirdistfromme += Diff2;
                            }
                            if (theirdistfromme > BestPassEval)
                            {
                                BestPassEval = theirdistfromme;
                                BestPassTarget = P;
                            }
                        }
                    }
                }
            }
            return (BestPassTarget);
        }
        /// <summary>
        /// Recomputes ClosestOpponent and its squared distance for every teammate, this player
        /// included, ignoring opposing goalkeepers; the cost is teammates × opponents distance
        /// checks.
        /// </summary>
        private void SetTeamMatesSpaceFromOppo()
        {
            foreach (Player P1 in mOurTeam.mPlayers)
            {
                float DistSquared = 100000.0f;
                Player ClosestOpp = null;
                foreach (Player P2 in mOpposition.mPlayers)
                {
                    // leave the keepers alone
                    if (!P2.IsGoalkeeper())
                    {
                        Vector3 DistVector = P2.GetPos() - P1.GetPos();
                        float Dist = DistVector.LengthSquared();
                        if (Dist < DistSquared)
                        {
                            DistSquared = Dist;
                            ClosestOpp = P2;
                        }
                    }
                }
                P1.ClosestOpponent = ClosestOpp;
                P1.ClosestOpponentDistSquared = DistSquared;
            }
        }
        private void SetThroughOnGoal()
        {
            // see if the player isn't surrounded by opponents
            bool AnOppPlayerIsClose = false;
            // The check point lies 4 units from the player toward the opposing goal.
            Vector3 FromGoalDir = GetPos() - mOpposition.mOurGoal;
            GameManager.SafeNormalize(ref FromGoalDir);
            Vector3 CheckPos = GetPos() - 4.0f*FromGoalDir;
            foreach (Player P in mOpposition.mPlayers)
            {
                if (!P.IsGoalkeeper())
                {
                    Vector3 Diff = CheckPos - P.GetPos();
                    if (Diff.LengthSquared() < 4.5f*4.5f)
                    {
                        AnOppPlayerIsClose = true;
                        break;
                    }
                }
            }
            if (!AnOppPlayerIsClose)
            {
                AIThroughOnGoal = true;
            }
            // Being forced to the other half cancels any through-on-goal run and zeroes the hold
            // timer.
            if (mBeingForcedToOtherHalf)
            {
                AIThroughOnGoal = false;
                mHoldBallTimer = 0.0f;
            }
        }
        /// <summary>
        /// Decides what an AI carrier does next. It refreshes closest-opponent data, then either
        /// lines up a pass to the best-spaced teammate while the team still needs AI passes and the
        /// carrier is not through on goal, or sets mTargetPos for a dribble. The pass is only
        /// started here; MakePass releases it later on the animation event.
        /// </summary>
        public void AIRunWithBall()
        {
            SetTeamMatesSpaceFromOppo();
            SetThroughOnGoal();
            bool StillPlayingPass = false;

            // AI for AI->AI passes
            if (mOurTeam.NumAIPassesRequiredBeforeGoal > 0 && !AIThroughOnGoal)
            {
                // While the pass overlay is already playing nothing is re-picked, and mTargetPos
                // keeps its value.
                if (mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
                {
                    Player PassTarget = GetBestTeamMateToPassTo();
                    if (PassTarget != null)
                    {
                        // Marks the intended receiver so the PassingGame bookkeeping in
                        // CheckForCatchBall can recognise it.
                        PassTarget.mNextPassGamePassTarget = true;
                        // change target pos appropriately
                        if (ClosestOpponent != null &&
                            ClosestOpponentDistSquared < 5.0f * 5.0f)
                        {
                            // An opponent within 5 bends the run: v1 grows as the opponent closes,
                            // and the direction mixes away-from-opponent with weight v1 and
                            // toward-receiver with weight 5 − v1. Example: an opponent 2 away
                            // gives v1 = 3, so −3 toward the opponent plus 2 toward the receiver,
                            // normalised and set 5 ahead.
                            Vector3 t1 = ClosestOpponent.GetPos() - GetPos();
                            Vector3 t2 = PassTarget.GetPos() - GetPos();
                            GameManager.SafeNormalize(ref t1);
                            GameManager.SafeNormalize(ref t2);
                            float v1 = 5.0f - (float)Math.Sqrt(ClosestOpponentDistSquared);
                            Vector3 V2 = -v1 * t1 + (5.0f - v1) * t2;

                            GameManager.SafeNormalize(ref V2);
                            mTargetPos = GetPos() + 5.0f * V2;
                        }
                        else
                            mTargetPos = PassTarget.GetPos();

                        Vector3 Diff = PassTarget.GetPos() - GetPos();
                        GameManager.SafeNormalize(ref Diff);

                        // The pass starts only when the receiver lies within about 73 degrees of
                        // the facing (cosine above 0.3) and the hold timer is below 300 ms;
                        // otherwise the timer is capped at 1000 and the carrier keeps running.
                        float Dot = Vector3.Dot(Diff, mLocation.Up);

                        if (mHoldBallTimer < 300.0f && Dot > 0.3f)
                        {
                            if (mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
                            {
                                mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass], CurrentlyMirrored());
                                mAnimationPlayer.Overlay.ProceedPastHold = true;
                            }
                            // Direction from this player to the receiver's matrix translation. The
                            // team fields make the receiver head for the ball and waive its catch
                            // delay, and the opposition's last target is cleared.
                            mThrowVec = new Vector2(PassTarget.mLocation.M41, 
                                PassTarget.mLocation.M42) - 
                                new Vector2(GetPos().X, GetPos().Y);
                            GameManager.SafeNormalize(ref mThrowVec);
                            mOurTeam.CurrPassTarget = PassTarget;
                            mOurTeam.LastPassTarget = PassTarget;
                            mOpposition.LastPassTarget = null;
                            return;
                        }
                        else
                        {
                            if (mHoldBallTimer > 1000.0f)
                                mHoldBallTimer = 1000.0f;
                        }
                        return;
                    }
                }
                else
                    StillPlayingPass = true;
            }

            // Dribble target: start at the player and add a step toward the opposing goal, shaped
            // by whether the goal is more than 12 away.
            if (!StillPlayingPass)
            {
                // perceive a target point in space to head for
                mTargetPos = GetPos();
                // drift in the opp goal direction
                Vector3 OppGoalDiff = mOpposition.mOurGoal - GetPos();
                float OGDist = OppGoalDiff.Length();

                if (OGDist > 12.0f)
                {
                    GameManager.SafeNormalize(ref OppGoalDiff);
                    // Far from goal the target lies 10 units toward it.
                    mTargetPos += OppGoalDiff*10;

                    // change direction depending on their proximity
                    if (!AIThroughOnGoal && ClosestOpponent != null &&
                        ClosestOpponentDistSquared < 49.0f)
                    {
                        // An opponent within 7 and in front (cosine above 0.3) pushes the target
                        // sideways by (7 − distance) × cosine, to whichever perpendicular also
                        // points more toward the goal. Example: an opponent 3 away at cosine 0.8
                        // shifts it 3.2.
                        Vector3 Diff = ClosestOpponent.GetPos() - GetPos();
                        float Dist = Diff.Length();                    
                        GameManager.SafeNormalize(ref Diff);
                        GameManager.SafeNormalize(ref OppGoalDiff);
                        float Dot = Vector3.Dot(Diff, OppGoalDiff);
                        if (Dot > 0.3f)
                        {
                            // ok, they're kinda in front of me
                            Vector3 ARight = new Vector3(-Diff.Y, Diff.X, 0);
                            Vector3 ALeft = new Vector3(Diff.Y, -Diff.X, 0);
                            float LeftDot = Vector3.Dot(ARight, OppGoalDiff);
                            float RightDot = Vector3.Dot(ALeft, OppGoalDiff);

                            float Strength = (7.0f - Dist) * Dot;
                            if (LeftDot > RightDot)
                                mTargetPos += Strength * ARight;
                            else
                                mTargetPos += Strength * ALeft;

                        }
                    }
                }
                else
                {
                    // Close to goal the step mixes straight-at-goal with a sideways direction.
                    GameManager.SafeNormalize(ref OppGoalDiff);

                    bool Shooting = false;
                    if (mShootingUp && OppGoalDiff.Y > 0.5f)
                        Shooting = true;
                    else
                        if (!mShootingUp && OppGoalDiff.Y < -0.5f)
                            Shooting = true;

                    // The sideways direction is flipped when the opposition's nearest player lies
                    // behind, against the goal direction.
                    Vector3 OppAvoidDir = mOpposition.NearestPlayer.GetPos() - GetPos();
                    GameManager.SafeNormalize(ref OppAvoidDir);

                    Vector3 ARight = new Vector3(-OppGoalDiff.Y, OppGoalDiff.X, 0);

                    float Dot = Vector3.Dot(OppAvoidDir, OppGoalDiff);
                    if (Dot < 0.0f)
                    {
                        ARight.X = -ARight.X;
                        ARight.Y = -ARight.Y;
                    }

                    // Prop = (distance − 4) / 8, floored at 0: at 12 the step is straight at goal,
                    // at 8 half and half, at 4 or closer purely sideways; the target is 4 units
                    // along the mix.
                    float Prop = (OGDist - 4.0f) / 8.0f;
                    if (!Shooting)
                        Prop = (OGDist - 4.0f) / 8.0f;
                    if (Prop < 0.0f) Prop = 0.0f;

                    mTargetPos += 4.0f * (Prop * OppGoalDiff + (1.0f - Prop) * ARight);
                }
            }
        }
        /// <summary>
        /// Lets a controller whose Team is -1 trigger saves for this keeper: a press edge arms
        /// mSaveTimer for 1.5 s, only once the last save has lapsed (below -0.9).
        /// </summary>
        private void LookForSaveClick()
        {
            for (int i = 0; i < Game.GameMan.Controllers.Length; i++)
            {
                if (Game.GameMan.Controllers[i].Team == -1)
                {
                    GameManager.ControllerInfo CI = Game.GameMan.Controllers[i];
                    if ((CI.PadState.ButState & 1024) > 0 && (CI.LastPadState.ButState & 1024) == 0
                        && mSaveTimer < -0.9f)
                    {
                        mSaveTimer = 1.5f;
                    }
                }
            }
        }
        /// <summary>
        /// Goalkeeper AI: after the early exits it either waits out a kneedrop, holds and releases
        /// the ball, tracks a shot at goal, or takes the idle spot in front of the goal. It writes
        /// mTargetPos and may set the sprint bit; UpdateAIControlled turns the target into movement
        /// afterwards.
        /// </summary>
        private void UpdateGoalKeeper()
        {
            if (DisableKeepers)
                return;

            if (Game.GameMan.GameState == GameManager.eGameState.HalfTime ||
                Game.GameMan.GameState == GameManager.eGameState.FullTime)
                return;

            // A keeper taking its own team's set piece is driven by the set-piece code instead.
            if (IsOurSetPiece() && this == mOurTeam.SetPieceTaker)
                return;

            // In the shooting modes save presses are read every frame, before the decked check.
            if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining ||
                Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame)
                LookForSaveClick();

            if (mState == PlayerState.eDecked)
                return;

            // While kneeling the keeper stays where it is; in play and without the ball it returns
            // to the goalie idle clip once the kneedrop has run 1.2 s.
            if (mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eKneedrop])
            {
                if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
                {
                    if (IHaveTheBall() == false)
                    {
                        if (mAnimationPlayer.current.TimeValue.TotalSeconds > 1.2f)
                            mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eGoalieIdle], true, false);
                    }
                }
                mTargetPos = GetPos();

                return;
            }
            if (IHaveTheBall())
            {
                // On teams with no human players, or in shooting training, the keeper holds the
                // ball for the hold timer and then passes with KickBallAI(true). In a training
                // match a second decrement runs, so the timer drains twice as fast.
                if (mOurTeam.NumHumanPlayers == 0 || Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining)
                {
                    if (mHoldBallTimer > 0.0f && mAnimationPlayer.CurrentClip != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eKneedrop])
                        mHoldBallTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
                    if (Game.GameMan.IsTrainingMatch() && mAnimationPlayer.CurrentClip != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eKneedrop])
                        mHoldBallTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
                    if (mHoldBallTimer <= 0.0f)
                    {
                        KickBallAI(true);
                    }
                }
                return;
            }

            Vector3 DistVector = mOurTeam.mOurGoal - GetPos();
            // More than 3 from the goal the keeper sprints while stamina lasts, with the same -0.5
            // penalty when it runs out.
            if (DistVector.LengthSquared() > 9.0f && SprintTimer > 0.0f)
            {
                Actions |= (int)ActionBits.eSprint;
                SprintTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (SprintTimer < 0.0f)
                    SprintTimer = -0.5f;   // so there's a delay of 0.5s
            }

            if (Game.GameMan.MatchBall.LastThrowWasAShot &&
                Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld)
            {
                // Shot tracking: CPVLen is the cosine between the ball's flight and its line to
                // the goal, and Intersect is where the ball will be after travelling the goal
                // distance along that flight. A flight within about 36 degrees (0.81) that passes
                // within 1.5 of the goal centre sends the keeper to 1 unit back along the flight
                // from that point.
                Vector3 OurGoalBallDist = (mOurTeam.mOurGoal - Game.GameMan.MatchBall.mPos);
                float OGBDist = OurGoalBallDist.Length();
                Vector3 Dir = Game.GameMan.MatchBall.mVel;
                GameManager.SafeNormalize(ref Dir);

                float CPVLen = Vector3.Dot(OurGoalBallDist, Dir) / OGBDist;
                Vector3 Intersect = Game.GameMan.MatchBall.mPos + OGBDist*Dir;
                float IGDist = (Intersect - mOurTeam.mOurGoal).Length();

                if (CPVLen > 0.81f && IGDist < 1.5f)
                {
                    mTargetPos = Intersect - 1.0f*Dir;
                    // deal with shots straight in and not
                    // yet in
                    if (mShootingUp)
                    {
                        // Keeps the target at least 0.5 in front of the goal on the field side,
                        // for shots that arrive straight in.
                        if (mTargetPos.Y < mOurTeam.mOurGoal.Y + 0.5f)
                            mTargetPos.Y = mOurTeam.mOurGoal.Y + 0.5f;
                    }
                    else
                    {
                        if (mTargetPos.Y > mOurTeam.mOurGoal.Y - 0.5f)
                            mTargetPos.Y = mOurTeam.mOurGoal.Y - 0.5f;
                    }

                    if (float.IsNaN(mTargetPos.X))
                        throw new InvalidProgramException("NaN in goalkeeper update");
                    return;
                }

            }

            // idle position
                mTargetPos = mOurTeam.mOurGoal;

                // Idle spot from the goal centre: with the ball in front (its direction's
                // field-ward part above 0.15) the keeper steps 0.5 toward it; otherwise the ball
                // is level with or behind the goal line, and the keeper moves 0.5 toward the
                // ball's side and 0.35 out.
                Vector3 BallDir = Game.GameMan.MatchBall.mPos - mOurTeam.mOurGoal;
                GameManager.SafeNormalize(ref BallDir);
                float BallVert;
                if (mShootingUp)
                    BallVert = BallDir.Y;
                else
                    BallVert = -BallDir.Y;

                // Do 2 step behaviour
                if (BallVert > 0.15f)
                {
                    mTargetPos += 0.5f * BallDir;
                }
                else
                {
                    if (BallDir.X < 0)
                        mTargetPos.X -= 0.5f;
                    else
                        mTargetPos.X += 0.5f;

                    if (mShootingUp)
                        mTargetPos.Y += 0.35f;
                    else
                        mTargetPos.Y -= 0.35f;
                }

                if (float.IsNaN(mTargetPos.X))
                    throw new InvalidProgramException("NaN in goalkeeper update");
        }
        /// <summary>
        /// A new base clip may start when the current clip has flag bit 1 or 8, or when it would
        /// reach its end within this frame's elapsed time.
        /// </summary>
        private bool CanIStartANewClip()
        {
            if (((int)mAnimationPlayer.CurrentClip.Flags & 9) > 0)
                return (true);

            if (mAnimationPlayer.CurrentTime.TotalSeconds + 
                Game.CurrentGameTime.ElapsedGameTime.TotalSeconds >= 
                    mAnimationPlayer.CurrentClip.Duration.TotalSeconds)
                return (true);

            return (false);
        }
        /// <summary>
        /// Picks the base clip from speed and moves. The face-off taker keeps the clamp clip once
        /// the officials are ready, and leaving the face-off state returns it to eNormal; decked
        /// players keep their fall clip.
        /// </summary>
        private void SetAnimFromVel()
        {
            if (mState == PlayerState.eFacingOff)
            {
                if (Game.GameMan.mOfficials.ReadyForFaceoff())
                {
                    if (mAnimationPlayer.CurrentClip != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp])
                        mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp], true, false);
                    if (Game.GameMan.GameState != GameManager.eGameState.FaceOff)
                        mState = PlayerState.eNormal;
                    return;
                }
                else
                {
                    if (Game.GameMan.GameState != GameManager.eGameState.FaceOff)
                        mState = PlayerState.eNormal;
                }
            }
            if (mState == Player.PlayerState.eDecked)
                return;

            if (CanIStartANewClip())
            {
                // StartClip is only called when the choice changes, so an ongoing run is not
                // restarted.
                int Anim = GetAnimForSpeed();

                if (mAnimationPlayer.CurrentClip != Game.PlayerRend.Anims[Anim])
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[Anim], true, true);
            }
        }
        /// <summary>
        /// Seconds to the ball for team decisions: 1000 when sin-binned or substituting out, 0 with
        /// the ball, else FindTimeToIntercept at 6 + 2 × mSpeed. Example: mSpeed 1.0 runs at 8; a
        /// decked player with 1.5 s left adds 3 s.
        /// </summary>
        public void CalcTimeToBall()
        {
            float ActualSpeed = 0f;
            if (mSinBinTimer > 0.0f)
                mTimeToBall = 1000.0f;
            else if (mState == PlayerState.eSubGoingOff)
                mTimeToBall = 1000.0f;
            else if (IHaveTheBall())
            {
                mTimeToBall = 0.0f;
                mIntersectPos = Game.GameMan.MatchBall.mPos;
            }
            else
            {
                mTimeToBall = FindTimeToIntercept(6.0f + (Info.mSpeed * 2), ref ActualSpeed);
            }

            if (float.IsNaN(mTimeToBall))
                throw new InvalidProgramException("NaN in intercept calculation");

            if (mState == PlayerState.eDecked && mStateChangeTimer > 0.0f)
            {
                mTimeToBall += ((float)mStateChangeTimer * 2);
            }
        }
        /// <summary>
        /// Within 0.05 the move is zero. Between 0.05 and 1 the raw difference is kept, so the
        /// player slows on arrival unless DontSlowToTarget is set; beyond 1 it is a unit vector.
        /// Example: 0.4 away gives a length of 0.4, or 0.6 with sprint.
        /// </summary>
        private void SetMoveVecFromTargetPos()
        {
            Vector3 Diff = mTargetPos - GetPos();
            float DiffLength = Diff.Length();
            if (DiffLength > 0.05f)
            {
                mMoveVec.X = Diff.X;
                mMoveVec.Y = Diff.Y;

                if (DiffLength > 1.0f || DontSlowToTarget)
                    GameManager.SafeNormalize(ref mMoveVec);
            }
            else
            {
                mMoveVec = Vector2.Zero;
            }
            if (float.IsNaN(mMoveVec.X))
                throw new InvalidProgramException("Nan");

            if ((Actions & (int)ActionBits.eSprint) > 0)
            {
                mMoveVec *= SprintBoostMultiplier;
            }
        }
        private void UpdatePlayerSetPieceTaking()
        {
            if (IsOurSetPiece() && this == mOurTeam.SetPieceTaker)
                UpdateSetPieceTaker();
        }
        /// <summary>
        /// During a face-off the team's taker runs the duel and everyone else walks to their
        /// targets. Afterwards the taker's button press stops this team's face-off clock once,
        /// records the game clock, removes the change-player bit so the same press does not switch
        /// players, and sends the result over the network.
        /// </summary>
        private void UpdatePlayerFaceOffTaking()
        {
            if (Game.GameMan.GameState == GameManager.eGameState.FaceOff)
            {
                if (this == mOurTeam.SetPieceTaker)
                    UpdateFaceOffTaker();
                else
                    MovePlayerUnderAIControl();

                return;
            }

            // player may have stopped clock
            if (this == mOurTeam.SetPieceTaker && (Actions & (int)ActionBits.eNumptyButton) > 0)
            {
                if (mHome)
                {
                    if (!Game.GameMan.mOfficials.HomeTeamStoppedFOClock)
                    {
                        Game.GameMan.mOfficials.HomeTeamStoppedFOClock = true;
                        Game.GameMan.mOfficials.HomeFaceOffMS = Game.GameMan.GameClockMS;
                        Actions &= ~(int)ActionBits.eChangePlayer;
                        Game.GameMan.GameNet.SendFaceOffResults();
                    }
                }
                else
                {
                    if (!Game.GameMan.mOfficials.AwayTeamStoppedFOClock)
                    {
                        Game.GameMan.mOfficials.AwayTeamStoppedFOClock = true;
                        Game.GameMan.mOfficials.AwayFaceOffMS =
                            Game.GameMan.GameClockMS;
                        Actions &= ~(int)ActionBits.eChangePlayer;
                        Game.GameMan.GameNet.SendFaceOffResults();
                    }
                }
            }
        }
        /// <summary>
        /// AI side of face-offs: a non-taker left in eFacingOff returns to idle. During the
        /// face-off only the taker of a team with no human players runs it; afterwards such a team
        /// stops its clock with a 1% chance per update, about 1.7 s on average at 60 updates per
        /// second.
        /// </summary>
        private void UpdateAIFaceOffTaking()
        {
            if (mState == PlayerState.eFacingOff && this != mOurTeam.SetPieceTaker)
            {
                mState = PlayerState.eNormal;
                mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], true, false);
            }

            if (Game.GameMan.GameState == GameManager.eGameState.FaceOff)
            {
                if (this == mOurTeam.SetPieceTaker && mOurTeam.NumHumanPlayers == 0)
                    UpdateFaceOffTaker();
            }
            else
            {
                // player may have stopped clock
                if (mOurTeam.NumHumanPlayers == 0)
                {
                    if (mHome)
                    {
                        if (!Game.GameMan.mOfficials.HomeTeamStoppedFOClock && Game.GameMan.SetPieceRand.NextDouble() < 0.01 /* AI STOPPED FO CLOCK RATE */)
                        {
                            Game.GameMan.mOfficials.HomeTeamStoppedFOClock = true;
                            Game.GameMan.mOfficials.HomeFaceOffMS = Game.GameMan.GameClockMS;
                        }
                    }
                    else
                    {
                        if (!Game.GameMan.mOfficials.AwayTeamStoppedFOClock && Game.GameMan.SetPieceRand.NextDouble() < 0.01 /* AI STOPPED FO CLOCK RATE */)
                        {
                            Game.GameMan.mOfficials.AwayTeamStoppedFOClock = true;
                            Game.GameMan.mOfficials.AwayFaceOffMS =
                                Game.GameMan.GameClockMS;
                        }
                    }
                }
            }
        }
        private void UpdateSub()
        {
            // Substitutes head for the halfway line at X = 0. Home players keep Y between 9 and
            // 2.5 below halfway, away players the same band above. Example: with WorldDims.Y = 100
            // a home player at Y 60 aims at 47.5, one at 30 aims at 41, and one at 44 stays level.
            mTargetPos.X = 0;
            mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f;

            if (mHome)
            {
                if (GetPos().Y > mTargetPos.Y - 2.5f)
                {
                    mTargetPos.Y -= 2.5f;
                }
                else if (GetPos().Y < mTargetPos.Y - 2.5f - 6.5f)
                {
                    mTargetPos.Y -= 2.5f + 6.5f;
                }
                else
                {
                    mTargetPos.Y = GetPos().Y;
                }
            }
            else
            {
                if (GetPos().Y < mTargetPos.Y + 2.5f)
                {
                    mTargetPos.Y += 2.5f;
                }
                else if (GetPos().Y > mTargetPos.Y + 2.5f + 6.5f)
                {
                    mTargetPos.Y += 2.5f + 6.5f;
                }
                else
                {
                    mTargetPos.Y = GetPos().Y;
                }
            }
        }
        private void UpdateSinner()
        {
            // work out how many have just been subbed
            int Number = 0;

            // Counts sin-binned teammates listed before this one, so each gets its own bench slot
            // 2 units further out.
            foreach (Player P in mOurTeam.mPlayers)
            {
                if (P == this)
                    break;
                else if (P.mSinBinTimer > 0.0f)
                    Number++;
            }

            // A player on the way back (exactly 999.0) who comes within 5 of the ball rejoins play
            // at once.
            if (mSinBinTimer == 999.0)
            {
                Vector3 Diff = Game.GameMan.MatchBall.mPos - GetPos();

                if (Diff.LengthSquared() < 25.0f)
                {
                    mSinBinTimer = 0;
                    return;
                }
            }

            // The bench spot is 1.5 beyond whichever side line the bench is on; home players queue
            // below the halfway line from 5 out, away players above.
            Vector3 vBenchPos = Game.PitchRend.GetBenchPos();

            if (vBenchPos.X < 0)
                mTargetPos.X = -1.5f;
            else
                mTargetPos.X = Game.PitchRend.WorldDims.X + 1.5f;

            if (mHome)
                mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f - 5.0f - (Number * 2.0f);
            else
                mTargetPos.Y = Game.PitchRend.WorldDims.Y * 0.5f + 5.0f + (Number * 2.0f);

            // quit when you get near your mark
            if (Math.Abs(GetPos().X - mTargetPos.X) < 1.0f)
            {
                // On arrival a returning player picks a stick for the phase of play: short for the
                // team with the ball or its own set piece, long otherwise, and a swap when neither
                // team has or had it. The team is told and the stick body rebuilt.
                if (mSinBinTimer == 999.0)
                {
                    // we're subbed off, so switch stick depending on which team has the ball
                    if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
                    {
                        if (mOurTeam.WeHaveOrHadTheBall())
                        {
                            LongStick = false;
                        }
                        else if (mOpposition.WeHaveOrHadTheBall())
                        {
                            LongStick = true;
                        }
                        else
                        {
                            LongStick = !LongStick;
                        }
                    }
                    else if (IsOurSetPiece())
                    {
                        LongStick = false;
                    }
                    else
                    {
                        LongStick = true;
                    }

                    mOurTeam.mHasLongStickManOn = LongStick;
                    PhysUpdateStick();
                    mSinBinTimer = 0.0f;
                }
                // The penalty runs down only while in play.
                if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
                    mSinBinTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;

                // Remove returns true only the first time, so both teams hear once that the
                // penalty ended.
                if (mSinBinTimer <= 0 && mOurTeam.mSinners.Remove(this))
                {
                    mOurTeam.DoTopLevelAI(Team.GameEvent.SinBinEnded, mHome);
                    mOpposition.DoTopLevelAI(Team.GameEvent.SinBinEnded, mHome);
                }
            }
        }
        /// <summary>
        /// For AI carriers that are not keepers and whose hold timer is at most 1000 ms: with no
        /// non-keeper opponent near a point 4 ahead toward goal, the carrier is through on goal and
        /// its timer set to 1000 so it keeps running. Being forced to the other half zeroes the
        /// timer instead.
        /// </summary>
        private void AIAssessWithBallOptions()
        {
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
                return;

            bool AnOppPlayerIsClose = false;
            if (mHoldBallTimer > 1000.0f)
                return;

            Vector3 FromGoalDir = GetPos() - mOpposition.mOurGoal;
            float  Dist = FromGoalDir.LengthSquared();
            GameManager.SafeNormalize(ref FromGoalDir);
            Vector3 CheckPos = GetPos() - 4.0f*FromGoalDir;
            foreach (Player P in mOpposition.mPlayers)
            {
                if (P.mRole != Formation.ePlayerRoles.GoalKeeper)
                {
                    Vector3 Diff = CheckPos - P.GetPos();
                    if (Diff.LengthSquared() < 4.5f*4.5f)
                    {
                        AnOppPlayerIsClose = true;
                        break;
                    }
                }
            }
            if (!AnOppPlayerIsClose)
            {
                AIThroughOnGoal = true;
                mHoldBallTimer = 1000.0f;
            }
            if (mBeingForcedToOtherHalf)
            {
                mHoldBallTimer = 0.0f;
            }
        }
        private bool PlayingAPassingOrShootingAnim()
        {
            if (PlayingAShootingAnim())
                return true;
            if (PlayingAPassingAnim())
                return (true);
            return (false);
        }
        private bool PlayingAPassingAnim()
        {
           if (mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
            {
                return (true);
            }
            return (false);
        }
        private bool PlayingAShootingAnim()
        {
           // A shot is any overlay or base clip carrying flag bit 16.
           if (mAnimationPlayer.CurrentOverlay != null &&
                ((int)mAnimationPlayer.CurrentOverlay.Flags & 16) != 0)
               return (true);
            if (((int)mAnimationPlayer.CurrentClip.Flags & 16) > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Flag bit 64 on the base clip or the overlay means SetMoveVecFromAnim decides movement.
        /// </summary>
        private bool AnimOverridesMovement()
        {
            if (((int)mAnimationPlayer.CurrentClip.Flags & 64) > 0)
                return (true);

            if (mAnimationPlayer.CurrentOverlay != null &&
                ((int)mAnimationPlayer.CurrentOverlay.Flags & 64) > 0)
                return (true);

            return false;
        }
        /// <summary>
        /// AI frame: sync from physics, clear actions, run face-off and set-piece roles, let the
        /// keeper, sin-bin and substitute routines set mTargetPos, turn it into mMoveVec, then
        /// adjust for the ball, set pieces and the decked state. Facing and the stick overlay
        /// follow, then catching and the carrier's shot, pass or spin choice, and last the base
        /// clip.
        /// </summary>
        private void UpdateAIControlled()
        {
            AIThroughOnGoal = false;

            // Physics decides position: the matrix translation is refreshed from the body before
            // any decision uses it.
            mLocation.M41 = mPhysBody.DerivedPosition.X;
            mLocation.M42 = mPhysBody.DerivedPosition.Y;

            if (float.IsNaN(GetPos().X))
                throw new InvalidProgramException("Nan in player update (pos2)");

            Actions = 0;
            Vector3 LocationCopy = mLocation.Translation;

            // Ball direction at the start of the frame; players near their target face this way.
            Vector3 OriginalPickDir = Game.GameMan.MatchBall.mPos - LocationCopy;
            mPlayerControlledTime = 0;

            UpdateAIFaceOffTaking();
            UpdatePlayerSetPieceTaking();

            if (float.IsNaN(GetPos().X))
                throw new InvalidProgramException("Nan in player update (pos 3)");
            // declaration of default intentions
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                // Later routines overwrite mTargetPos, so a sin-binned or substituting player
                // follows those orders whatever its role.
                UpdateGoalKeeper();
            }
            if (mSinBinTimer > 0)
            {
                UpdateSinner();
            }
            if (mState == PlayerState.eSubComingOn || mState == PlayerState.eSubGoingOff)
            {
                if (!IHaveTheBall())
                {
                    UpdateSub();
                }
            }

            if (float.IsNaN(GetPos().X))
                throw new InvalidProgramException("Nan in player update (pos 5)");

            ModifyTargetPosToAvoidCrease();       
            SetMoveVecFromTargetPos();            

            if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
            {
                if (Game.GameMan.MatchBall.mState != Ball.BallStates.BallStateHeld &&
                    CanIGoForBall())
                {
                    // The intended receiver of a loose pass runs at unit speed straight at
                    // mIntersectPos, overriding the target, when CanIGoForBall allows;
                    // mIntersectPos holds the last intercept estimate.
                    if (this == mOurTeam.LastPassTarget)
                    {
                        Vector3 Diff = mIntersectPos - LocationCopy;
                        float Dist = Diff.Length();
                        if (Dist > 0.05f)
                        {
                            mMoveVec.X = Diff.X;
                            mMoveVec.Y = Diff.Y;
                            GameManager.SafeNormalize(ref mMoveVec);
                        }
                    }
                }
            }

            // An opponent too close to a set-piece spot has its move vector replaced so it walks
            // away.
            CheckForLegalSetPiecePosition();
            UpdateDeckedState();

            if (float.IsNaN(GetPos().X))
                throw new InvalidProgramException("Nan in player update (pos 6)");

            if (IHaveTheBall() == false)
            {
                mKickVec = Vector2.Zero;

                // Stick AI for stick checks
                if (mOpposition.WeHaveTheBall())
                {
                    // check for stick raise
                    Vector3 Diff3 = Game.GameMan.MatchBall.mPos - GetPos();
                    // When the opponents hold the ball within reach (1.5, or 2.2 with a long
                    // stick, compared squared) the stick points straight at it; SetPhysForce then
                    // pushes the stick that way.
                    Diff3.Z = 0;
                    float LengthTest = 2.25f;
                    if (LongStick)
                    {
                        LengthTest = 4.84f;
                    }
                    if (Diff3.LengthSquared() < LengthTest)  // 1.5^2                    
                    {
                        GameManager.SafeNormalize(ref Diff3);
                        mKickVec.X = Diff3.X;
                        mKickVec.Y = Diff3.Y;
                    }
                }
            }

            Vector3 MoveVec = new Vector3(mMoveVec, 0);
            // Movement and facing rules, first match wins: stop when decked, facing off, acting as
            // a pick or frozen; let the animation move the player; stop on base clip flag 32; for
            // overlay flag 32 keepers stop and others move at half speed; spin; carriers
            // mid-release face the shot or pass; the nearest player faces its meeting point;
            // keepers at their own set piece face the far goal; others face the target, or the
            // ball within about 1.45.
            if (mState == PlayerState.eDecked || mState == PlayerState.eFacingOff || 
                mBeingAPick || FreezeTime > 0.0f)
            {
                if (mBeingAPick)
                {
                    // prolong being picky if he's still behind.
                    Vector3 PickDir = Game.GameMan.MatchBall.mPos - GetPos();
                    // A pick ends early once the ball has moved to the far side of its original
                    // direction.
                    GameManager.SafeNormalize(ref PickDir);
                    float Dot = Vector3.Dot(PickDir, OrigPickDirection);
                    if (Dot < 0)
                        mBeingAPickTimer = 0.0f;
                }
                mMoveVec = Vector2.Zero;
            }
            else if (AnimOverridesMovement())
            {
                SetMoveVecFromAnim();
            }
            else if (((int)mAnimationPlayer.CurrentClip.Flags & 32) > 0)
            {
                mMoveVec = Vector2.Zero;
                // Places both bodies back at the current location while the clip pins the player.
                SetPos(mLocation.M41, mLocation.M42);
            }
            else if (mAnimationPlayer.CurrentOverlay != null &&
                ((int)mAnimationPlayer.CurrentOverlay.Flags & 32) > 0 )
            {
                if (mRole == Formation.ePlayerRoles.GoalKeeper)
                {
                    mMoveVec = Vector2.Zero;
                    SetPos(mLocation.M41, mLocation.M42);
                }
                else
                    mMoveVec *= 0.5f;
            }
            else if (mSpinMoveTimer > 0.0f)
            {
                // Only the facing follows the spin here; mMoveVec is left untouched. Example:
                // halfway through a 0.75 s spin the angle is π.
                float Angle = MathHelper.TwoPi * (float)mSpinMoveTimer * (float)mSpinMoveDir /
                    (MaxSpinMoveTimer);

                Matrix B = Matrix.CreateRotationZ(Angle);

                MoveVec = Vector3.Transform(MoveVec, B);
                TurnToFace(MoveVec, 1.0f);
            }
            else if (IHaveTheBall() && PlayingAPassingOrShootingAnim())
            {
                if (PlayingAShootingAnim())
                {
                    Vector3 Diff4 = GetShotDir();
                    Diff4.Z = 0.0f;
                    GameManager.SafeNormalize(ref Diff4);
                    TurnToFace(Diff4, 0.1f);
                }
                else if (PlayingAPassingAnim())
                {
                    Vector3 Diff4 = new Vector3(mThrowVec.X, mThrowVec.Y, 0);
                    GameManager.SafeNormalize(ref Diff4);
                    TurnToFace(Diff4, 0.1f);
                }
            }
            else if (this == mOurTeam.NearestPlayer &&
                Game.GameMan.GameState == GameManager.eGameState.InPlay &&
                mSinBinTimer == 0)
            {
                Vector3 IntersectDiff = mIntersectPos - GetPos();
                if (IHaveTheBall())
                    IntersectDiff = mPlayerVel;
                if (IntersectDiff.LengthSquared() > 0.1f)
                {
                    GameManager.SafeNormalize(ref IntersectDiff);
                    TurnToFace(IntersectDiff, 0.1f);
                }
            }
            else
            {
                if (mRole == Formation.ePlayerRoles.GoalKeeper &&
                    IsOurSetPiece())
                {
                    Vector3 Dir1 = mOpposition.mOurGoal - GetPos();
                    TurnToFace(Dir1, 0.1f);
                }
                else
                {
                    Vector3 HeadingDir = mTargetPos - GetPos();
                    if (HeadingDir.LengthSquared() > 2.1f || mSinBinTimer > 0.0f)
                    {
                        GameManager.SafeNormalize(ref HeadingDir);
                        TurnToFace(HeadingDir, 0.1f);
                    }
                    else
                    {
                        TurnToFace(OriginalPickDir, 0.1f);
                    }
                }
            }

            SetOverlayAccordingToStickPos();

            // Refreshed again because the SetPos calls above may have moved the bodies.
            mLocation.M41 = mPhysBody.DerivedPosition.X;
            mLocation.M42 = mPhysBody.DerivedPosition.Y;
            if (float.IsNaN(GetPos().X))
                throw new InvalidProgramException("Nan in player update (pos)");

            CheckForCatchBall();
            // Carrier decisions run after the catch check, only on teams with no human players and
            // only while the stick is free (no overlay, an overlay with flag bit 8, or the stick
            // switch).
            if (IHaveTheBall() && mOurTeam.NumHumanPlayers == 0)
            {
                if (mAnimationPlayer.CurrentOverlay == null ||
                    ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0 ||
                    mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch])
                {
                    if (mHoldBallTimer > 0.0f && mAnimationPlayer.CurrentClip != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eKneedrop])
                        mHoldBallTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;

                    CheckForBlatantShot();

                    // When the hold timer is out or the carrier is forced away: try a shot;
                    // failing that re-assess; if still out, pass to a good target. If no pass
                    // started, a keeper or a carrier whose spin has cooled down spins away from
                    // the nearest opponent with a fresh 2000 to 3000 ms hold; anyone else passes
                    // or throws at goal, except in one-on-one training.
                    if (mHoldBallTimer <= 0.0f || mBeingForcedToOtherHalf)
                    {
                        if (!CheckforShot())
                        {
                            AIAssessWithBallOptions();
                            if (mHoldBallTimer <= 0.0f)
                            {
                                // kick it away
                                KickBallAI(false);
                                if (mAnimationPlayer.CurrentOverlay == null ||
                                    ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0)
                                {
                                    // random spin
                                    if (mSpinMoveTimer < -3.0f || mRole == Formation.ePlayerRoles.GoalKeeper)
                                    {
                                        // spin away from the nearest opponent
                                        mHoldBallTimer = 2000 + Game.GameMan.SetPieceRand.NextDouble() * 1000.0f;
                                        // The spin lasts 0.75 s, turning the way chosen by which
                                        // side of Left the nearest opponent is on.
                                        mSpinMoveTimer = 0.75;
                                        Vector3 Dir = mOurTeam.mOpposition.NearestPlayer.GetPos() - GetPos();
                                        GameManager.SafeNormalize(ref Dir);
                                        float LDot = Vector3.Dot(Dir, GetLocation().Left);
                                        if (LDot > 0)
                                            mSpinMoveDir = 1;
                                        else
                                            mSpinMoveDir = -1;
                                    }
                                    else if (Game.GameMan.GameType != GameManager.eGameTypes.OneOnOneTraining)
                                        KickBallAI(true);
                                }
                            }
                        }
                    }
                }
            }

            // Frozen players stand still, and the freeze runs down here.
            if (FreezeTime > 0.0f)
            {
                FreezeTime -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                mMoveVec.X = 0;
                mMoveVec.Y = 0;
            }

            SetAnimFromVel();

            if (float.IsNaN(GetPos().X))
                throw new InvalidProgramException("Nan in player update (pos)");
        }
        public Vector3 GetStickEnd()
        {
            Matrix[] Poses = mAnimationPlayer.GetWorldTransforms();

            if (LongStick)
            {
                // The hand bone is the plain stick end; a long stick extends half the
                // hand-minus-previous-bone segment further and goes 0.4 back along the hand's
                // forward axis.
                Vector3 Back = Poses[19].Translation - Poses[18].Translation;
                return Poses[19].Translation + g_LongStickMod * Back + 
                    g_LSM2 * Poses[19].Forward;
            }

            return (Poses[19].Translation);
        }
        /// <summary>
        /// Strictly closer: equal distances return false.
        /// </summary>
        public bool CloserToOurGoalThan(Player P)
        {
            Vector3 Diff = GetPos() - mOurTeam.mOurGoal;
            float LS = Diff.LengthSquared();
            if ((P.GetPos() - mOurTeam.mOurGoal).LengthSquared() > LS)
                return true;
            return false;
        }

        /// <summary>
        /// Factor = 0.85 + half the related rating above 1 + 0.06 per team upgrade level. Example:
        /// mSpeed 1.2 with shoe level 2 gives 0.85 + 0.1 + 0.12 = 1.07. Types outside the switch,
        /// such as gloves or head, use only the base and the upgrade parts.
        /// </summary>
        public float UpgradeFactor(Equipment.EquipmentType Type)
        {
            float EqFac = 0;
            switch (Type)
            {
                case Equipment.EquipmentType.eShoes:
                    EqFac = (Info.mSpeed - 1.0f) * 0.5f;
                    break;
                case Equipment.EquipmentType.eShafts:
                    EqFac = (Info.mPassAccuracy - 1.0f) * 0.5f;
                    break;
                case Equipment.EquipmentType.eRibPads:
                    EqFac = (Info.mHeading - 1.0f) * 0.5f;
                    break;
                case Equipment.EquipmentType.eArmPads:
                    EqFac = (Info.mShotAccuracy - 1.0f) * 0.5f;
                    break;
            }
            return (0.85f + EqFac + mOurTeam.OurUpgrades.UpgradeLevel[(int)Type] * 0.06f);
        }
        /// <summary>
        /// True when the stick is pushed past 0.3 and its direction lies 60 to 120 degrees from the
        /// line to the opposing goal, that is, sideways.
        /// </summary>
        private bool PushingToSide()
        {
            if (mKickVec.LengthSquared() > 0.3f * 0.3f)
            {
                Vector2 KickNorm = mKickVec;
                GameManager.SafeNormalize(ref KickNorm);
                float Dot;
                Vector2 PlayerToTheirGoal = 
                    new Vector2(mOpposition.mOurGoal.X - GetPos().X, 
                        mOpposition.mOurGoal.Y - GetPos().Y);
                GameManager.SafeNormalize(ref PlayerToTheirGoal);
                Vector2.Dot(ref KickNorm, ref PlayerToTheirGoal, out Dot);
                if (Math.Abs(Dot) < 0.5f)
                    return true;
            }
            return (false);
        }
        /// <summary>
        /// Turns the frame's intent into forces: scales mMoveVec into a body force, brakes near the
        /// target, adds any one-frame force, sets collision and damping for the game state, drags
        /// the stick onto the body and pushes the stick into its pose. Nothing happens without a
        /// body.
        /// </summary>
        public void SetPhysForce()
        {
            if (mPhysBody != null)
            {
                if (float.IsNaN(mTargetPos.X))
                    throw new InvalidProgramException("Nan in update");

                if (float.IsNaN(GetPos().X))
                    throw new InvalidProgramException("Nan in update (pos)");

                Vector3 Diff = mTargetPos - GetPos();
                // Slow down chainging
                float Dist = Diff.Length();
                // The braking radius is 3 in play and 3.5 outside it.
                float BSqrt = 1.0f;
                float DistToBeGin = 2.0f+1.0f;
                if (Game.GameMan.GameState != GameManager.eGameState.InPlay)
                    DistToBeGin = 2.5f+1.0f;// bit slower in start game

                // A penetrated body pushes at half force.
                if (mPhysBody.Penetrated)
                    BSqrt *= 0.5f;

                // Within 0.25 s of a contact, a hit from in front (within about 53 degrees of the
                // facing) weakens the push: the nearest player keeps 0.5 + 0.5 × (1 − cosine) of
                // it and others 0.55 + 0.5 × (1 − cosine), so a head-on hit halves it. While a
                // push timer runs, braking is skipped instead.
                if (Game.CurrentGameTime.TotalGameTime.TotalSeconds - LastContactTime < 0.25f)
                {
                    if (mPushTimer <= 0.0f)
                    {
                        float HitsideDot = Vector3.Dot(GetLocation().Up, LastHitDir);
                        if (HitsideDot > 0.6f)
                        {
                            if (this == mOurTeam.NearestPlayer)
                                BSqrt *= 0.5f + 0.5f * (1.0f - HitsideDot);
                            else
                                BSqrt *= 0.55f + 0.5f * (1.0f - HitsideDot);
                        }
                    }
                    else
                        DontSlowToTarget = true;
                }

                // Force = move vector × 40 × the hit and penetration scaling × the shoe factor.
                Vector2 BMove = new Vector2(mMoveVec.X * AIForceFactor * BSqrt * UpgradeFactor(Equipment.EquipmentType.eShoes),
                    mMoveVec.Y * AIForceFactor * BSqrt * UpgradeFactor(Equipment.EquipmentType.eShoes));

                if (PI.StickIndex == 2) // defend stance
                    BMove *= 0.5f;

                // if below the radius to slow down..
                if (!DontSlowToTarget && Dist < DistToBeGin && !IHaveTheBall() && ((Actions 
                    & (int)ActionBits.eSprint) == 0))
                {
                    // Braking when not sprinting, not holding the ball and not exempted: Vel is
                    // the squared speed, and v²/(2d) is the deceleration needed to stop within d.
                    // If that exceeds the available force, the force is reversed. Example: speed 5
                    // at 0.5 from the target needs 25, while a move vector of 0.5 gives 20, so the
                    // player brakes.
                    float Vel = mPhysBody.DerivedVelocity.LengthSquared();

                    float VBr = Vel / (2.0f * Dist);

                    float Force = BMove.Length();

                    if (VBr > Force)
                    {
                        // counter the bodies velocity to cause it to stop.
                        BMove.X = -BMove.X;
                        BMove.Y = -BMove.Y;
                    }                
                    else if (Game.GameMan.GameState != GameManager.eGameState.InPlay)
                    {
                        // Out of play, the set-piece taker, AI players and everyone during a
                        // face-off are placed exactly on the target once within StickWidth, and
                        // get no force.
                        if (IsOurSetPiece() && this == mOurTeam.SetPieceTaker || 
                            (mPlayerControlled == -1 || Game.GameMan.GameState == GameManager.eGameState.FaceOff))
                        {
                            if (Dist < StickWidth)
                            {
                                // just position at target
                                SetPos(mTargetPos.X, mTargetPos.Y);
                                BMove = Vector2.Zero;     
                            }
                        }
                    }
                }

                // mAddForce is used once and cleared.
                BMove += mAddForce;
                mAddForce = Vector2.Zero;

                if (float.IsNaN(BMove.X))
                    throw new InvalidProgramException("Nan in force");
                if (float.IsNaN(BMove.Y))
                    throw new InvalidProgramException("Nan in force");

                mPhysBody.addGlobalForce(ref BMove);

                // During breaks and face-offs no one collides; decked players pass through others
                // and use the lower damping.
                if (Game.GameMan.GameState == GameManager.eGameState.HalfTime ||
                    Game.GameMan.GameState == GameManager.eGameState.FullTime ||
                    Game.GameMan.GameState == GameManager.eGameState.FaceOff)
                {
                    mPhysBody.VelocityDamping = Player.NormalDamping;
                    mPhysBody.CollisionEnabled = false;
                    mStickPhysBody.CollisionEnabled = false;
                }
                else if (mState == PlayerState.eDecked)
                {
                    mPhysBody.CollisionEnabled = false;
                    mStickPhysBody.CollisionEnabled = false;
                    mPhysBody.VelocityDamping = Player.DeckedDamping;
                }
                else
                {
                    mPhysBody.CollisionEnabled = true;
                    mStickPhysBody.CollisionEnabled = true;
                    mPhysBody.VelocityDamping = Player.NormalDamping;
                }

                // constrain stick to spring body a bit
                Vector2 Move1 = mPhysBody.DerivedPosition - mStickPhysBody.getPointMass(3).Position;

                // The whole stick is translated so its point mass 3 sits on the body centre,
                // keeping it attached however it was knocked.
                if (float.IsNaN(Move1.X))
                    throw new InvalidProgramException("Nan in up (pos)");
                for (int i = 0; i < mStickPhysBody.PointMassCount; i++)
                {
                    mStickPhysBody.getPointMass(i).Position += Move1;
                }


                // Stick collision ends up set by play state alone, whatever the branch above
                // chose.
                if (Game.GameMan.GameState != GameManager.eGameState.InPlay)
                {
                    mStickPhysBody.CollisionEnabled = false;
                }
                else
                {
                    mStickPhysBody.CollisionEnabled = true;
                }

                if (IHaveTheBall() == false)
                {
                    if (mSmoothedKickVec.LengthSquared() > 0.01f)
                    {
                        // stick check
                        mStickCheckTimer = 0.0f;
                        // Without the ball, a stick input over 0.1 pushes stick points 1 and 2
                        // along the smoothed input at a fifth of the flick force; with no input
                        // the stick rests toward Left, tilted 0.2 toward the facing.
                        Vector2 KVec = new Vector2(mSmoothedKickVec.X, mSmoothedKickVec.Y);

                        mStickPhysBody.getPointMass(1).Force += KVec * Player.StickFlickForceFactor * 0.2f;
                        mStickPhysBody.getPointMass(2).Force += KVec * Player.StickFlickForceFactor * 0.2f;
                        return;
                    }
                    else
                    {
                        mStickCheckTimer = 0.0f;
                        Vector2 KVec = new Vector2(mLocation.Left.X, mLocation.Left.Y);
                        KVec.X += mLocation.Up.X * 0.2f;
                        KVec.Y += mLocation.Up.Y * 0.2f;
                        
                        if (float.IsNaN(mLocation.Left.X))
                            throw new InvalidProgramException("Nan in up sdt(pos)");

                        mStickPhysBody.getPointMass(1).Force += KVec * Player.StickFlickForceFactor * 0.2f;
                        mStickPhysBody.getPointMass(2).Force += KVec * Player.StickFlickForceFactor * 0.2f;
                    }
                }
                else
                {
                    // With the ball the stick is pushed at full force away from a sideways stick
                    // input, or else away from the opposition's nearest player.
                    bool Pushing = PushingToSide();
                    mStickCheckTimer = 0.0f;
                    Vector2 KVec;
                    if (Pushing)
                    {
                        KVec = -mSmoothedKickVec;
                    }
                    else
                    {
                        // check for any sensible players
                        KVec = new Vector2(
                            (mOpposition.NearestPlayer.GetPos()).X - GetPos().X,
                            (mOpposition.NearestPlayer.GetPos()).Y - GetPos().Y);
                    }
                    GameManager.SafeNormalize(ref KVec);

                    Vector2 KVecInv = new Vector2(-KVec.X, -KVec.Y);

                    if (float.IsNaN(mLocation.Left.X))
                        throw new InvalidProgramException("Nan in up sdt(pos)");

                    mStickPhysBody.getPointMass(1).Force += KVecInv * Player.StickFlickForceFactor;
                    mStickPhysBody.getPointMass(2).Force += KVecInv * Player.StickFlickForceFactor;
                }
            }
        }
        /// <summary>
        /// Releases, catches and won face-offs call this to resume play: any state not listed, such
        /// as a throw or a face-off, becomes InPlay, while breaks, celebrations and the set-piece
        /// delay are left alone.
        /// </summary>
        public void CheckForStateChange(bool PickedUp)
        {
            switch (Game.GameMan.GameState)
            {
                case GameManager.eGameState.InPlay:
                case GameManager.eGameState.DelayBeforeSetPiece:
                case GameManager.eGameState.HomeCelebration:
                case GameManager.eGameState.AwayCelebration:
                case GameManager.eGameState.HalfTime:
                case GameManager.eGameState.FullTime:
                    break;
                default:
                    Game.GameMan.GameState = GameManager.eGameState.InPlay;
                    break;
            }
        }
        /// <summary>
        /// During DelayBeforeSetPiece the pending set piece decides. Face-offs belong to neither
        /// team.
        /// </summary>
        public bool IsOurSetPiece()
        {
            GameManager.eGameState State = Game.GameMan.GameState;
            if (State == GameManager.eGameState.DelayBeforeSetPiece)
                State = Game.GameMan.mSetPiece;

            switch (State)
            {
                case GameManager.eGameState.FaceOff:
                    return (false);
                case GameManager.eGameState.HomeThrow:
                    if (mHome)
                        return true;
                    break;
                case GameManager.eGameState.AwayThrow:
                    if (!mHome)
                        return true;
                    break;
            }
            return (false);
        }

        // Returns:
        // 0  Player cannot take a set piece
        // 1  Player can fairly take set piece
        public int CheckForValidSetPieceTaking()
        {
            // The officials must allow the set piece and every player on both teams must stand
            // legally; CheckForLegalSetPiecePosition also overwrites offenders' move vectors. For
            // throws only the awarded team may take it, through its set-piece controller or an AI;
            // any other state returns 1.
            if (Game.GameMan.mOfficials.CanITakeSetPiece(false) == false)
                return (0);
            // positioning automatically fail the pass
            foreach (Player P in Game.GameMan.AwayTeam.mPlayers)
            {
                if (P.CheckForLegalSetPiecePosition() == false)
                    return (0);
            }
            foreach (Player P in Game.GameMan.HomeTeam.mPlayers)
            {
                if (P.CheckForLegalSetPiecePosition() == false)
                    return (0);
            }
            switch (Game.GameMan.GameState)
            {
                case GameManager.eGameState.HalfTime:
                case GameManager.eGameState.FullTime:
                    return (0);
                case GameManager.eGameState.AwayThrow:
                    if (mHome)
                        return (0);
                    if (mPlayerControlled == mOurTeam.SetPieceController || 
                        mPlayerControlled == -1)
                        return (1);
                    return (0);
                case GameManager.eGameState.HomeThrow:
                    if (!mHome)
                        return (0);
                    if (mPlayerControlled == mOurTeam.SetPieceController || 
                        mPlayerControlled == -1)
                        return (1);
                    return (0);
                default:
                    return (1);
            }
        }
        private void AIShot()
        {
            Vector2 ToGoal = new Vector2(GetPos().X, GetPos().Y);
            if (!mShootingUp)
            {
                mKickVec = new Vector2(Game.PitchRend.WorldDims.X * 0.5f, 0) - 
                    ToGoal;
            }
            else
            {
                mKickVec = new Vector2(Game.PitchRend.WorldDims.X * 0.5f,
                    Game.PitchRend.WorldDims.Y) - ToGoal;
            }
            Random Rand = new Random();
            float RandomFac = (((float)Rand.NextDouble() - 0.5f) *
                (2.0f - Info.mShotAccuracy) * 20.0f) * (3.141592f / 180.0f);
            Matrix B = Matrix.CreateRotationZ(RandomFac);

            mKickVec = Vector2.Transform(mKickVec, B);

            GameManager.SafeNormalize(ref mKickVec);

            Game.GameMan.MatchBall.mVel.X = mKickVec.X * 35.0f * Info.mPower;
            Game.GameMan.MatchBall.mVel.Y = mKickVec.Y * 35.0f * Info.mPower;
            Game.GameMan.MatchBall.mVel.Z = mKickVec.Length() * 5.0f * Info.mPower;
        }
        private void FindBestPassTarget(ref Player PassTarget)
        {
            if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining
                || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame)
            {
                // Index 1 of the away team is always the receiver in these modes, whichever team
                // passes.
                PassTarget = Game.GameMan.AwayTeam.mPlayers[1];
                return;
            }

            float BestPassEval = -1.0f;
            // Each fit teammate 5 to 25 × mPower away scores 100, × 1.2 if ahead in the attacking
            // direction or × 0.3 if behind, then × (cosine to the facing + 0.6). Example: a
            // teammate ahead at 45 degrees scores 120 × 1.307 ≈ 157. PassTarget keeps its incoming
            // value when none beats minbestpasseval.
            foreach (Player P in mOurTeam.mPlayers)
            {
                float PassEval = 0.0f;

                if (P != this && P.mState == PlayerState.eNormal && P.mSinBinTimer <= 0)
                {
                    Vector3 PlayerDist = P.GetPos() - mLocation.Translation;
                    float Dist = PlayerDist.Length();
                    if (Dist > 5.0f && Dist < 25.0f * Info.mPower)
                    {
                        PassEval = 100;
                        if (mShootingUp)
                        {
                            if (PlayerDist.Y < 0)
                                PassEval *= 0.3f;
                            else
                                PassEval *= 1.2f;
                        }
                        else
                        {
                            if (PlayerDist.Y > 0)
                                PassEval *= 0.3f;
                            else
                                PassEval *= 1.2f;
                        }
                        Vector3 Up = mLocation.Up;
                        GameManager.SafeNormalize(ref PlayerDist);
                        float Dot = Vector3.Dot(Up, PlayerDist);
                        Dot += 0.6f;
                        PassEval *= Dot;
                        if (PassEval > BestPassEval)
                        {
                            if (PassEval > minbestpasseval)
                            {
                                PassTarget = P;
                                BestPassEval = PassEval;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns false with no target. In the shooting modes the target goes into the
        /// opposition's LastPassTarget and ours is cleared; otherwise into ours. The pass overlay
        /// starts with ProceedPastHold so it runs on to its release event, where Update calls
        /// MakePass.
        /// </summary>
        private bool AIPass()
        {
            Vector3 Location = mLocation.Translation;
            Vector2 Location2 = new Vector2(Location.X, Location.Y);

            Player PassTarget = null;
            FindBestPassTarget(ref PassTarget);
            if (PassTarget == null)
            {
                return false;
            }
            if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining
                || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame)
            {
                mOurTeam.LastPassTarget = null;
                mOpposition.LastPassTarget = PassTarget;
                mOurTeam.CurrPassTarget = PassTarget;
            }
            else
            {
                mOurTeam.CurrPassTarget = PassTarget;
                mOurTeam.LastPassTarget = PassTarget;
                mOpposition.LastPassTarget = null;
            }
            if (mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
            {
                mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass], CurrentlyMirrored());
                mAnimationPlayer.Overlay.ProceedPastHold = true;            
            }
            mThrowVec = new Vector2(PassTarget.mLocation.M41, PassTarget.mLocation.M42) -
                Location2;
            GameManager.SafeNormalize(ref mThrowVec);
            return true;
        }
        private void AISetPiece(GameManager.eGameState State)
        {
            Vector3 Dir = new Vector3(Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y - 
                10.0f, 0.0f);

            switch (State)
            {
                case GameManager.eGameState.HomeThrow:
                case GameManager.eGameState.AwayThrow:
                    if (!mShootingUp)
                        Dir.Y = 10.0f;

                    Dir -= Game.GameMan.mSetPiecePosn;
                    GameManager.SafeNormalize(ref Dir);
                    float Force = Info.mPower;
                    Vector3 AddForce = new Vector3(0, 20, 7);
                    break;

                case GameManager.eGameState.FaceOff:
                    if (!mShootingUp)
                        Dir.Y = 10.0f;

                    Dir -= Game.GameMan.mSetPiecePosn;
                    GameManager.SafeNormalize(ref Dir);
                    Dir *= (1.0f + mPlayerVel.Length())*0.2f;
                    break;
            }
        }
        /// <summary>
        /// Lob toward the opposing goal: the aim is the goal plus a random offset of up to 5 in X
        /// and Y, and the ball gets 1.4 × distance of horizontal speed and 0.5 × distance upward.
        /// Example: 20 away gives 28 along the ground and 10 up. It resets the shot clock but is
        /// not counted as a shot.
        /// </summary>
        private void ThrowGilman()
        {
            Vector3 Diff = mOpposition.mOurGoal - GetPos();
            mThrowVec.X = Diff.X;
            mThrowVec.Y = Diff.Y;
            GameManager.SafeNormalize(ref mThrowVec);
            Vector3 FinalBallPos = Game.GameMan.MatchBall.mPos;
            FinalBallPos.Z = 0;
            Vector3 BallVel = Game.GameMan.MatchBall.mVel;
            // Called before the ball is freed so a throw or face-off state becomes InPlay.
            CheckForStateChange(false);

            Vector3 Dir = new Vector3(mThrowVec.X, mThrowVec.Y, 0.0f);
            Vector3 Target = new Vector3();
            mOpposition.LastPassTarget = null;
            Target = mOpposition.mOurGoal;
            Target.X += 5.0f - 10.0f * (float)Game.GameMan.SetPieceRand.NextDouble();
            Target.Y += 5.0f - 10.0f * (float)Game.GameMan.SetPieceRand.NextDouble();
            Target -= FinalBallPos;
            float Length = Target.Length();
            Vector3 FlatDir = Target;
            FlatDir.Z = 0.0f;
            GameManager.SafeNormalize(ref FlatDir);
            Dir.X = FlatDir.X; Dir.Y = FlatDir.Y;
            float Prop = 1.0f;
            Game.GameMan.SetPieceRand.NextDouble();
            Game.GameMan.MatchBall.mVel.X = Length * Prop * Dir.X * 1.4f;
            Game.GameMan.MatchBall.mVel.Y = Length * Prop * Dir.Y * 1.4f;
            Game.GameMan.MatchBall.mVel.Z = Length * Prop * 0.5f;

            Game.GameMan.ReSetShotClock();
            Game.GameMan.MatchBall.LastThrowWasAShot = false;
            Game.GameMan.MatchBall.LastShotPos = Game.GameMan.MatchBall.mPos;
            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
            Game.GameMan.MatchBall.LastTouchedBy = this;
            Game.GameMan.MatchBall.LastHeldBy = this;
            Game.GameMan.MatchBall.LastThrownByControllerIndex = mPlayerControlled;
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            Game.GameMan.MatchBall.UpdatePredictedPositions();
            // record the player thrower
            mOurTeam.CheckForPlayerChange(false, mPlayerControlled, this);
            if (Game.AudioEnabled)
            {
                KickCue = Game.GameSoundBank.GetCue("Kick");
                KickCue.Apply3D(Game.mAudioListener, mAudioEmitter);
            }

            // Rumble scales with the velocity change: a change of 30 gives 0.6 on the throwing
            // controller, if one threw.
            Vector3 ChangeVec = Game.GameMan.MatchBall.mVel - BallVel;
            float Length2 = ChangeVec.Length();

            if (Game.GameMan.MatchBall.LastThrownByControllerIndex >= 0)
                Game.GameMan.Controllers[Game.GameMan.MatchBall.LastThrownByControllerIndex].RumbleValue = Length2 * 0.02f;
        }
        /// <summary>
        /// Fallback AI release: starts the pass overlay aimed at the opposing goal. MakePass uses
        /// the team's CurrPassTarget if one is still set, otherwise this direction.
        /// </summary>
        private void AIChuck()
        {
            Vector3 Diff = mOpposition.mOurGoal - GetPos();
            if (mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
            {
                mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass], CurrentlyMirrored());
                mAnimationPlayer.Overlay.ProceedPastHold = true;
            }
            mThrowVec.X = Diff.X;
            mThrowVec.Y = Diff.Y;
            GameManager.SafeNormalize(ref mThrowVec);
        }
        /// <summary>
        /// Chooses a shot clip and whether it plays as an overlay. The dive action forces a
        /// full-body dive to the side the goal is on (positive cross Z means counter-clockwise from
        /// the facing). Otherwise Rval below 0.3 may give a round-the-back shot (goal within 0.35
        /// rad and clockwise) or a moving dive (speed above 2, angle 0.3–0.8 rad). The rest
        /// overlay: sidearm below 0.6, underarm below 0.8, else eShoot.
        /// </summary>
        private int GetShootAnim(ref bool PlayOverlaid)
        {
            int SAnim = (int)PlayerRenderer.PlayerAnimations.eShoot;

            Vector3 ShotDir = mOurTeam.ShotTargetPos - GetPos();
            GameManager.SafeNormalize(ref ShotDir);
            Vector3 Up = GetLocation().Up;

            float Rval = (float)Game.GameMan.SetPieceRand.NextDouble();
            PlayOverlaid = false;

            if ((Actions & (int)ActionBits.eDiveShot) > 0)
            {
                Vector3 Side = Vector3.Cross(Up, ShotDir);
                if (Side.Z > 0.0f)
                    SAnim = (int)PlayerRenderer.PlayerAnimations.eDiveShot;
                else
                    SAnim = (int)PlayerRenderer.PlayerAnimations.eDiveShotL;
                return SAnim;
            }

            if (Rval < 0.3f)
            {
                float UDot = Vector3.Dot(Up, ShotDir);
                float UAngle = (float)Math.Acos(UDot);

                if (UAngle < 0.35f)
                {
                    Vector3 Side = Vector3.Cross(Up, ShotDir);
                    if (Side.Z < 0.0f)
                        return (int)PlayerRenderer.PlayerAnimations.eRoundTheBackShot;
                }

                if (mPlayerVel.LengthSquared() > 2 * 2 && UAngle > 0.3f && UAngle < 0.8f)
                {
                    Vector3 Side = Vector3.Cross(Up, ShotDir);
                    if (Side.Z > 0.0f)
                        SAnim = (int)PlayerRenderer.PlayerAnimations.eDiveShot;
                    else
                        SAnim = (int)PlayerRenderer.PlayerAnimations.eDiveShotL;
                    return SAnim;
                }
            }

            PlayOverlaid = true;
            if (Rval < 0.6f)
                SAnim = (int)PlayerRenderer.PlayerAnimations.eShoot_SideArm;
            else if (Rval < 0.8f)
                SAnim = (int)PlayerRenderer.PlayerAnimations.eShoot_UnderArm;

            return SAnim;
        }
        /// <summary>
        /// Takes an obvious chance early: once HeldTimer passes 0.5, within 10 of the goal and
        /// facing it within about 66 degrees, CheckforShot runs whatever the hold timer says.
        /// </summary>
        private void CheckForBlatantShot()
        {
            if (Game.GameMan.MatchBall.HeldTimer > 0.5f)
            {
                Vector3 OurGoalBallDist = mOpposition.mOurGoal - GetPos();
                if (OurGoalBallDist.LengthSquared() < 10.0f*10.0f)
                {
                    GameManager.SafeNormalize(ref OurGoalBallDist);
                    if (Vector3.Dot(OurGoalBallDist, mLocation.Up) > 0.4f)
                    {
                        CheckforShot();
                    }
                }
            }
        }
        /// <summary>
        /// Starts a shot animation when in play, not already shooting, within 18 of the opposing
        /// goal and with the goal within 60 degrees of the attacking axis. The ball leaves later
        /// through TakeShot on the animation event; true means a shot was started.
        /// </summary>
        private bool CheckforShot()
        {
            if (Game.GameMan.GameState != GameManager.eGameState.InPlay)
                return (false);
            if (PlayingAShootingAnim() == true)
                return false;

            Vector3 OurGoalBallDist = mOpposition.mOurGoal - GetPos();
            float OGBLength = OurGoalBallDist.Length();
            if (OGBLength > 18.0f) // 18 yards
                return false;


            GameManager.SafeNormalize(ref OurGoalBallDist);
            bool FacingGoalCorrectly = false;
            if (mShootingUp)
            {
                if (OurGoalBallDist.Y > 0.5f)
                    FacingGoalCorrectly = true;
            }
            else
            {
                if (OurGoalBallDist.Y < -0.5f)
                    FacingGoalCorrectly = true;
            }

            if (FacingGoalCorrectly == false)
                return false;

            // The aim is the goal centre; GetShotDir spreads it at release.
            mOurTeam.ShotTargetPos = mOpposition.mOurGoal;

            bool PlayOverlaid = false;
            int ShotAnim = GetShootAnim(ref PlayOverlaid);

            if (PlayOverlaid)
            {
                if (mAnimationPlayer.CurrentOverlay == null ||
                    ((int)mAnimationPlayer.CurrentOverlay.Flags & 16) == 0)
                {
                    mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[ShotAnim], CurrentlyMirrored());
                    mAnimationPlayer.Overlay.ProceedPastHold = true;
                }
            }
            else
            {
                if (mAnimationPlayer.CurrentOverlay != null)
                    mAnimationPlayer.StopOverlay();
                mAnimationPlayer.StartClip(Game.PlayerRend.Anims[ShotAnim], false, false);
            }
            return (true);
        }
        /// <summary>
        /// Does nothing unless the set piece can be taken; tries a pass and, when forcepass is set
        /// and no teammate qualifies, throws toward goal.
        /// </summary>
        private void KickBallAI(bool forcepass)
        {
            if (CheckForValidSetPieceTaking() == 0)
                return;

            if (!AIPass())
            {
                if (forcepass)
                AIChuck();
            }
        }
        /// <summary>
        /// Releases a pass. With a current target the speed comes from GetPassStrengthGivenDistance
        /// × 1.25 along the line from ball to target, with 15% of it upward; without one it is 35 ×
        /// mPower along mThrowVec with 10 × mPower upward. Either way one attempt is counted, then
        /// the ball is freed, stamped with this thrower and its predictions refreshed.
        /// </summary>
        private void MakePass()
        {
            Player PassTarget = mOurTeam.CurrPassTarget;
            Vector3 BallVel = Game.GameMan.MatchBall.mVel;
            bool OVerride = false;
            CheckForStateChange(false);
            if (PassTarget != null)
            {
                Vector3 Diff = PassTarget.GetPos() - Game.GameMan.MatchBall.mPos;
                float  Dist = Diff.Length();
                mThrowVec.X = Diff.X;
                mThrowVec.Y = Diff.Y;
                GameManager.SafeNormalize(ref mThrowVec);

                float PPres;
                PPres = Game.GameMan.MatchBall.GetPassStrengthGivenDistance(Dist) * g_PassMod;

                Game.GameMan.MatchBall.mVel.X = mThrowVec.X * PPres;
                Game.GameMan.MatchBall.mVel.Y = mThrowVec.Y * PPres;
                Game.GameMan.MatchBall.mVel.Z = PPres * 0.15f;          
                
                mOurTeam.TeamStats.NumPassesAttempted++;
                if (mPlayerControlled != -1)
                    Game.GameMan.Controllers[mPlayerControlled].ContStats.NumPassesAttempted++;
               
                mOurTeam.LastPassTarget = PassTarget;
                Game.GameMan.MatchBall.LastThrowWasAShot = false;
                OVerride = true;
            }
            if (!OVerride)
            {
                Game.GameMan.MatchBall.mVel.X = mThrowVec.X * ((35.0f) * Info.mPower);
                Game.GameMan.MatchBall.mVel.Y = mThrowVec.Y * ((35.0f) * Info.mPower);
                Game.GameMan.MatchBall.mVel.Z = (10.0f) * Info.mPower;
               
                mOurTeam.TeamStats.NumPassesAttempted++;
                if (mPlayerControlled != -1)
                    Game.GameMan.Controllers[mPlayerControlled].ContStats.NumPassesAttempted++;
                Game.GameMan.MatchBall.LastThrowWasAShot = false;
            }

            // Freeing the ball and stamping the touch time starts the 0.25 s catch delay that
            // keeps the thrower and others from grabbing it back at once.
            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
            Game.GameMan.MatchBall.LastTouchedBy = this;
            Game.GameMan.MatchBall.LastHeldBy = this;
            Game.GameMan.MatchBall.LastThrownByControllerIndex = mPlayerControlled;
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            Game.GameMan.MatchBall.UpdatePredictedPositions();

            // record the player thrower
            mOurTeam.CheckForPlayerChange(false, mPlayerControlled, this);
            if (Game.AudioEnabled)
            {
                KickCue = Game.GameSoundBank.GetCue("Kick");
                KickCue.Apply3D(Game.mAudioListener, mAudioEmitter);
            }

            Vector3 ChangeVec = Game.GameMan.MatchBall.mVel - BallVel;
            float Length2 = ChangeVec.Length();

            if (Game.GameMan.MatchBall.LastThrownByControllerIndex >= 0)
                Game.GameMan.Controllers[Game.GameMan.MatchBall.LastThrownByControllerIndex].RumbleValue = Length2 * 0.02f;
        }
        /// <summary>
        /// Human pass aiming, run every frame the pass is charged: direction from the move stick,
        /// the facing when the stick is nearly idle, or on network clients the Up of
        /// PI.PRILocation. The nearest teammate 2 to 50 away within about 36 degrees is chosen, and
        /// the throw bends toward it with weight 2 against 1. Example: aim (1,0) and receiver at
        /// (0,1) give (1,2)/√5. With no match the throw goes straight ahead with a target 20 out.
        /// </summary>
        public void LineUpPass()
        {
            Vector3 BallPos = Game.GameMan.MatchBall.mRenderPos;
            Vector3 Dir = new Vector3(mMoveVec.X, mMoveVec.Y, 0);

            if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.IAmServer == false)
            {
                Dir.X = PI.PRILocation.Up.X;
                Dir.Y = PI.PRILocation.Up.Y;
            }
            else if (Dir.LengthSquared() < 0.1f)
            {
                Dir.X = mLocation.Up.X;
                Dir.Y = mLocation.Up.Y;
            }

            GameManager.SafeNormalize(ref Dir);

            Vector3 Diff = new Vector3();
            Vector3 ToPlayerDir = new Vector3();

            float BestPassDistRating = 1000;
            float MaxPassDist = 25.0f;
            float DistRating = -1.0f;
            Player BestMatch = null;
            foreach (Player P in mOurTeam.mPlayers)
            {
                if (P != this && P.mState == PlayerState.eNormal && P.mSinBinTimer <= 0)
                {
                    Diff = P.PI.PRILocation.Translation - BallPos;
                    float Dist = Diff.Length();
                    // dirs
                    float DirVal = Vector3.Dot(Diff, Dir) / Dist;
                    if ( DirVal > DistRating)
                        DistRating = DirVal;
                    if (DirVal > 0.81f && Dist < 50.0f && Dist < BestPassDistRating && Dist > 2.0f)
                    {
                        BestPassDistRating = Dist;
                        ToPlayerDir = Diff;
                        BestMatch = P;
                    }
                }
            }
            mOpposition.LastPassTarget = null;
            float PassBendAmount = 2.0f; // the higher the bend, the more passing around people.
            // pxy contains the vector to make for the intended target
            Vector2 PXY = new Vector2();
            if (BestMatch == null)
            {
                Matrix M = GetLocation();
                PXY.X = M.Up.X;
                PXY.Y = M.Up.Y;
                mOurTeam.CurrPassTarget = null;
                mThrowVec.X = PXY.X;
                mThrowVec.Y = PXY.Y;
                mOurTeam.PassTargetPos.X = BallPos.X + 20.0f * PXY.X;
                mOurTeam.PassTargetPos.Y = BallPos.Y + 20.0f * PXY.Y;
                return;
            }
            else
            {
                mOurTeam.CurrPassTarget = BestMatch;
                float Dist = ToPlayerDir.Length();
                GameManager.SafeNormalize(ref ToPlayerDir);
                // The MaxPassDist factor cancels in the normalisation; only the 1:2 mix of aim and
                // receiver direction matters.
                PXY.X = (Dir.X + PassBendAmount * ToPlayerDir.X) * MaxPassDist / (1.0f + PassBendAmount);
                PXY.Y = (Dir.Y + PassBendAmount * ToPlayerDir.Y) * MaxPassDist / (1.0f + PassBendAmount);
                GameManager.SafeNormalize(ref PXY);
                mThrowVec.X = PXY.X;
                mThrowVec.Y = PXY.Y;
                mOurTeam.PassTargetPos.X = BallPos.X + Dist * PXY.X;
                mOurTeam.PassTargetPos.Y = BallPos.Y + Dist * PXY.Y;
                return;
            }
        }
        /// <summary>
        /// Mirror of KickStickPushedTowardsGoal for this team's own goal; ShootingTraining uses it
        /// to aim at that goal instead.
        /// </summary>
        private bool KickStickPushedTowardsOurGoal()
        {
            Vector3 AttDir = mOurTeam.mOurGoal;
            Vector3 KickVec = new Vector3(mKickVec.X, mKickVec.Y, 0.0f);
            Vector3 DistVec = AttDir - GetPos();

            bool FacingGoalCorrectly = false;
            if (mShootingUp)
            {
                if (DistVec.Y < -0.5f)
                    FacingGoalCorrectly = true;
            }
            else
            {
                if (DistVec.Y > 0.5f)
                    FacingGoalCorrectly = true;
            }
            if (FacingGoalCorrectly)
            {
                float Dist = DistVec.Length();
                float Dot = Vector3.Dot(DistVec, KickVec) / Dist;
                Vector3 IPoint = GetPos() + Dist * KickVec;
                float DistToGoal = (IPoint - AttDir).Length();

                if (Dot > 0.4f && DistToGoal < 10.0f)
                {
                    if (Game.GameMan.IndoorGame)
                    {
                        if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining)
                        {
                            if (Dist < 25.0f)
                                return (true);
                        }
                        else
                            if (Dist < 25.603200f) // 28 yards
                                return (true);
                    }
                    else
                    {
                        if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining)
                        {
                            if (Dist < 36.576f) // 40 yards
                                return (true);
                        }
                        else
                            if (Dist < 39.3192f) // 43 yards
                                return (true);
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// True when the stick points at the opposing goal from shooting range. The goal must lie
        /// more than 0.5 further along the attacking direction; the stick's reach point at the
        /// goal's distance must land within 10 of it with cosine × stick deflection above 0.4; the
        /// range limit depends on indoor or outdoor play and on ShootingTraining.
        /// </summary>
        private bool KickStickPushedTowardsGoal()
        {
            Vector3 AttDir = mOpposition.mOurGoal;
            Vector3 KickVec = new Vector3(mKickVec.X, mKickVec.Y, 0.0f);
            Vector3 DistVec = AttDir - GetPos();

            bool FacingGoalCorrectly = false;
            if (mShootingUp)
            {
                if (DistVec.Y > 0.5f)
                    FacingGoalCorrectly = true;
            }
            else
            {
                if (DistVec.Y < -0.5f)
                    FacingGoalCorrectly = true;
            }
            if (FacingGoalCorrectly)
            {
                float Dist = DistVec.Length();
                float Dot = Vector3.Dot(DistVec, KickVec) / Dist;
                Vector3 IPoint = GetPos() + Dist * KickVec;
                float DistToGoal = (IPoint - AttDir).Length();

                if (Dot > 0.4f && DistToGoal < 10.0f)
                {
                    if (Game.GameMan.IndoorGame)
                    {
                        if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining)
                        {
                            if (Dist < 25.0f)
                                return (true);
                        }
                        else
                            if (Dist < 25.603200f) // 28 yards
                                return (true);
                    }
                    else
                    {
                        if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining)
                        {
                            if (Dist < 36.576f) // 40 yards
                                return (true);
                        }
                        else
                            if (Dist < 39.3192f) // 43 yards
                                return (true);
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Aim for a shot relative to the ball, with X spread: a human's stick X (clamped to ±1)
        /// steers it, or a random ±2 when the stick is near centre; the AI gets a random ±(4 −
        /// mShotAccuracy)/2. The spread is scaled by 0.9 outdoors and 0.6 indoors. Example: AI
        /// accuracy 1 gives up to ±1.35.
        /// </summary>
        Vector3 GetShotDir()
        {
            Vector3 BallPos = Game.GameMan.MatchBall.mPos;
            Vector3 ShotDir = mOurTeam.ShotTargetPos - BallPos;
            float XAdjust = mMoveVec.X;
            if (XAdjust > 1.0f) XAdjust = 1.0f;
            else
                if (XAdjust < -1.0f) XAdjust = -1.0f;
            if (mPlayerControlled != -1)
            {
                if (Math.Abs(XAdjust) < 0.3f)
                {
                    float Range = 4.0f;
                    XAdjust = (float)Game.GameMan.SetPieceRand.NextDouble() * Range;
                    XAdjust -= Range * 0.5f;
                }
            }
            else
            {
                float Range = 4.0f - Info.mShotAccuracy;
                XAdjust = (float)Game.GameMan.SetPieceRand.NextDouble() * Range;
                XAdjust -= Range * 0.5f;
            }

            float AARange = 0.9f;
            if (Game.GameMan.IndoorGame)
                AARange = 0.6f;

            ShotDir.X += AARange * XAdjust;
            return ShotDir;
        }
        /// <summary>
        /// Releases a shot: flat direction from GetShotDir, horizontal speed 85 × mPower × shaft
        /// factor × QMod (0.75 for the AI, times the glove factor). Vertical speed is QMod × ((−14
        /// + random 0..8) × mPower + 0.6 × (distance − 5)), so close shots go downward. Example:
        /// power 1, distance 25, random 4 give 2 before QMod. It then counts the shot and whether
        /// it is on target and frees the ball.
        /// </summary>
        private void TakeShot()
        {
            Vector3 BallPos = Game.GameMan.MatchBall.mPos;
            BallPos.Z = 0;
            Vector3 BallVel = Game.GameMan.MatchBall.mVel;
            CheckForStateChange(false);
            Vector3 Dir = new Vector3(mKickVec.X, mKickVec.Y, 0.0f);
            Vector3 ShotDir = new Vector3();
            mOpposition.LastPassTarget = null;

            ShotDir = mOurTeam.ShotTargetPos - BallPos;

            float OGLength = ShotDir.Length();

            Vector3 FlatDir = GetShotDir();
            FlatDir.Z = 0.0f;
            GameManager.SafeNormalize(ref FlatDir);

            Dir.X = FlatDir.X; Dir.Y = FlatDir.Y;
            float QMod = 1.0f;
            if (mPlayerControlled == -1)
                QMod = 0.75f;
            QMod *= UpgradeFactor(Equipment.EquipmentType.eGloves);

            float RandBit = 8.0f * (float)Game.GameMan.SetPieceRand.NextDouble();
            if (Game.GameMan.IndoorGame && OGLength < 5.0f)
                OGLength -= 17.0f;
            OGLength -= 5.0f;
            Game.GameMan.MatchBall.mVel.X = QMod * Dir.X * 85.0f * Info.mPower *
                UpgradeFactor(Equipment.EquipmentType.eShafts);
            Game.GameMan.MatchBall.mVel.Y = QMod * Dir.Y * 85.0f * Info.mPower * 
                UpgradeFactor(Equipment.EquipmentType.eShafts);
            Game.GameMan.MatchBall.mVel.Z = QMod * ((-14.0f + RandBit)* Info.mPower + OGLength*elevFactor);

            Game.GameMan.ReSetShotClock();
            Game.GameMan.MatchBall.LastThrowWasAShot = true;
            Game.GameMan.MatchBall.LastShotPos = Game.GameMan.MatchBall.mPos;

            mOurTeam.TeamStats.NumShots++;
            if (mPlayerControlled != -1)
                Game.GameMan.Controllers[mPlayerControlled].ContStats.NumShots++;

            // is it on target?
            float PointToCenter = ShotDir.Y * Dir.X / Dir.Y;
            // On-target estimate: follows the flat direction over the Y distance to the aim to
            // find where it crosses the goal line in X, and compares that with the pitch centre
            // against the goal radius.
            PointToCenter = GetPos().X + PointToCenter;

            float GoalRadius = 1.83f;
            if (Game.GameMan.IndoorGame)
                GoalRadius = 1.22f;

            if (Math.Abs(PointToCenter - Game.PitchRend.WorldDims.X * 0.5f) < GoalRadius)
            {
                mOurTeam.TeamStats.NumShotsOnTarget++;
                if (mPlayerControlled != -1)
                    Game.GameMan.Controllers[mPlayerControlled].ContStats.NumShotsOnTarget++;
            }

            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
            Game.GameMan.MatchBall.LastTouchedBy = this;
            Game.GameMan.MatchBall.LastHeldBy = this;
            Game.GameMan.MatchBall.LastThrownByControllerIndex = mPlayerControlled;
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            // thrower players recorded
            Game.GameMan.MatchBall.UpdatePredictedPositions();
            mOurTeam.CheckForPlayerChange(false, mPlayerControlled, this);
            
            if (Game.AudioEnabled)
            {
                KickCue = Game.GameSoundBank.GetCue("Kick");
                KickCue.Apply3D(Game.mAudioListener, mAudioEmitter);
            }

            Vector3 ChangeVec = Game.GameMan.MatchBall.mVel - BallVel;
            float Length = ChangeVec.Length();

            if (Game.GameMan.MatchBall.LastThrownByControllerIndex >= 0)
                Game.GameMan.Controllers[Game.GameMan.MatchBall.LastThrownByControllerIndex].RumbleValue = Length * 0.02f;
        }

        /// <summary>
        /// Whether this player may go for a loose ball. Indoors always. Otherwise, with the ball in
        /// the half the team attacks toward, it may if the team's NumBack exceeds 4 or the player
        /// is in that half; in the other half, if NumUp exceeds 3 or the player is in that half.
        /// </summary>
        public bool CanIGoForBall()
        {
            if (Game.GameMan.MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f) // top
            {
                if (mShootingUp)
                {
                    if (mOurTeam.NumBack > 4 || Game.GameMan.IndoorGame)
                        return true;
                    else if (GetPos().Y > Game.PitchRend.WorldDims.Y * 0.5f)
                        return true;
                }
                else
                {
                    if (mOurTeam.NumUp > 3 || Game.GameMan.IndoorGame)
                        return true;
                    else if (GetPos().Y > Game.PitchRend.WorldDims.Y * 0.5f)
                        return true;
                }
            }
            else // bottom
            {
                if (mShootingUp)
                {
                    if (mOurTeam.NumUp > 3 || Game.GameMan.IndoorGame)
                        return true;
                    else if (GetPos().Y < Game.PitchRend.WorldDims.Y * 0.5f)
                        return true;
                }
                else
                {
                    if (mOurTeam.NumBack > 4 || Game.GameMan.IndoorGame)
                        return true;
                    else if (GetPos().Y < Game.PitchRend.WorldDims.Y * 0.5f)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// During the other team's throw a player within 5 of the spot is illegal: its move vector
        /// is set to walk from the spot toward its own goal and false is returned. Every other
        /// state is legal.
        /// </summary>
        private bool CheckForLegalSetPiecePosition()
        {
            switch (Game.GameMan.GameState)
            {
                case GameManager.eGameState.HomeThrow:
                    if (mHome == false)
                    {
                        Vector3 Delta = GetPos() - Game.GameMan.mSetPiecePosn;
                        if (Delta.LengthSquared() < (5 * 5))
                        {
                            Delta = mOurTeam.mOurGoal - Game.GameMan.mSetPiecePosn;
                            GameManager.SafeNormalize(ref Delta);
                            mMoveVec.X = Delta.X; mMoveVec.Y = Delta.Y;
                            return false;
                        }
                    }
                    break;
                case GameManager.eGameState.AwayThrow:
                    if (mHome == true)
                    {
                        Vector3 Delta = GetPos() - Game.GameMan.mSetPiecePosn;
                        if (Delta.LengthSquared() < (5 * 5))
                        {
                            Delta = mOurTeam.mOurGoal - Game.GameMan.mSetPiecePosn;
                            GameManager.SafeNormalize(ref Delta);
                            mMoveVec.X = Delta.X; mMoveVec.Y = Delta.Y;
                            return false;
                        }
                    }
                    break;
            }
            return true;
        }
        private void UpdateDeckedState()
        {
            if (mState == PlayerState.eDecked)
            {
                mStateChangeTimer -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                if (mStateChangeTimer <= 0.0f)
                {
                    // sort any frying physics out
                    SetPos(mLocation.M41, mLocation.M42);

                    // Before that the bodies are placed back at the current spot, resetting any
                    // squashed shape left from the fall.
                    mState = PlayerState.eNormal;
                }
            }
        }
        private void RecordKickDirs()
        {
        }
        private void FillKickVecFromRecordedDirs()
        {
        }
        /// <summary>
        /// Builds Actions, mMoveVec and mKickVec from the pad, using press edges (down now, up last
        /// frame) for one-shot actions and the held state for pass charging and sprint. Some
        /// buttons give different actions with and without the ball.
        /// </summary>
        private void ReadController()
        {
            if (mPlayerControlled < 0)
            {
                Actions = 0;
                return;
            }
            // A controller index past the network session's gamer count keeps last frame's input
            // and actions.
            if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.NetSession != null && 
                !Game.GameMan.GameNet.NetSession.IsDisposed && 
               mPlayerControlled >= Game.GameMan.GameNet.NetSession.AllGamers.Count)
            {
                return;
            }
            mMoveVec = Vector2.Zero;
            mKickVec = Vector2.Zero;
            Actions = 0;
            
            // A local network gamer with a menu screen showing gets no input this frame.
            if (Game.GameMan.NetworkGame && 
                Game.MenuMan.CurrentScreen.IsHidden == false && 
                Game.GameMan.GameNet.IsLocalGamer(mPlayerControlled))
            {
                return;
            }
            {
            GameManager.ControllerInfo CI = Game.GameMan.Controllers[mPlayerControlled];

            mMoveVec = CI.PadState.MoveVec;
            mKickVec = CI.PadState.ThrowVec;

            if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy)
                mMoveVec *= 1.1f;

            // One press both acts and asks for a player change; UpdatePlayerFaceOffTaking removes
            // the change bit after a face-off press.
            if ((CI.PadState.ButState & 32768) > 0 && (CI.LastPadState.ButState & 32768) == 0)
            {
                Actions |= (int)ActionBits.eAction;
                Actions |= (int)ActionBits.eChangePlayer;
            }
            if ((CI.PadState.ButState & 4) > 0 && (CI.LastPadState.ButState & 4) == 0)
            {
                Actions |= (int)ActionBits.eStutterStep;
            }
            if ((CI.PadState.ButState & 8) > 0 && (CI.LastPadState.ButState & 8) == 0
                && mOurTeam.WeHaveOrHadTheBall())
            {
                Actions |= (int)ActionBits.eSpinMove;
            }
            if ((CI.PadState.ButState & 2) > 0 && (CI.LastPadState.ButState & 2) == 0)
            {
                Actions |= (int)ActionBits.eSwimMove;
            }
            if ((CI.PadState.ButState & 8192) > 0 && (CI.LastPadState.ButState & 8192) == 0)
            {
                Actions |= (int)ActionBits.ePick;
            }
            if ((CI.PadState.ButState & 4096) > 0 && (CI.LastPadState.ButState & 4096) == 0)
            {
                Actions |= (int)ActionBits.eCutToCrease;
            }
            if ((CI.PadState.ButState & 4096) > 0)
            {
                Actions |= (int)ActionBits.eDiveShot;
            }
            // Holding the button charges a pass; the frame it is let go sets eMakePass.
            if ((CI.PadState.ButState & 32768) > 0)
            {
                Actions |= (int)ActionBits.eChargePass;
            }
            else
            {
                if ((CI.LastPadState.ButState & 32768) > 0)
                {
                    Actions |= (int)ActionBits.eMakePass;
                }
            }
            if ((CI.PadState.ButState & 1024) > 0 && (CI.LastPadState.ButState & 1024) == 0)
            {
                Actions |= (int)ActionBits.eSaveShot;
            }

            if ((CI.PadState.ButState & 16384) > 0)
            {
                if (SprintTimer > 0.0f)
                {
                    Actions |= (int)ActionBits.eSprint;
                    mMoveVec *= SprintBoostMultiplier;
                    // can't replenish sprint while sprinting
                    SprintTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                    if (SprintTimer < 0.0f)
                        SprintTimer = -0.5f;   // so there's a delay of 0.5s
                }
            }
            else
            {
                SprintTimer += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.15f;
                if (SprintTimer > 1.0f)
                    SprintTimer = 1.0f;
            }
            if ((CI.PadState.ButState & 1) > 0 && (CI.LastPadState.ButState & 1) == 0)
            {
                Actions |= (int)ActionBits.eNumptyButton;
            }

            if (IHaveTheBall() == false)
            {
                if ((CI.PadState.ButState & 2) > 0 && (CI.LastPadState.ButState & 2) == 0)
                {
                    Actions |= (int)ActionBits.eBodyCheck;
                }
                if ((CI.PadState.ButState & 4) > 0 && (CI.LastPadState.ButState & 4) == 0)
                {
                    Actions |= (int)ActionBits.eOneHandedStickCheck;
                }
             }
            else
            {
                if ((CI.PadState.ButState & 8) > 0 && (CI.LastPadState.ButState & 8) == 0)
                {
                    Actions |= (int)ActionBits.eStickFake;
                }
             }

            mKickVec.X = (mKickVec.X + mLastKickVec.X * 3) / 4.0f;
            mKickVec.Y = (mKickVec.Y + mLastKickVec.Y * 3) / 4.0f;
           }
        }
        private void TurnToFace(Vector3 Dir, float TurnRate)
        {
            float AngleFrom = (float)Math.Atan2(mLocation.Up.Y, mLocation.Up.X);
            AngleFrom -= MathHelper.PiOver2;
            float NewAngleFrom = AngleFrom;

            if (Info.mRole == 4)
                TurnRate *= 0.5f;

            float DTT = (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds / 16.6666f;
            if (DTT < 0.05f) DTT = 0.05f;
            if (DTT > 4) DTT = 4;

            TurnRate *= DTT;

            // standard behaviour
            {
                float AngleTo = (float)Math.Atan2(Dir.Y, Dir.X);
                AngleTo -= MathHelper.PiOver2;
                float Diff = Math.Abs(AngleTo - AngleFrom);

                if (Diff > MathHelper.PiOver4)
                {
                    if (AngleTo < AngleFrom)
                    {
                        if (Math.Abs((AngleTo + MathHelper.TwoPi) - AngleFrom) < Diff)
                        {
                            AngleTo += MathHelper.TwoPi;
                            Diff = Math.Abs(AngleTo - AngleFrom);
                        }
                    }
                    else
                    {
                        if (Math.Abs((AngleTo - MathHelper.TwoPi) - AngleFrom) < Diff)
                        {
                            AngleTo -= MathHelper.TwoPi;
                            Diff = Math.Abs(AngleTo - AngleFrom);
                        }
                    }
                }

                if (Diff < TurnRate)
                    NewAngleFrom = AngleTo;                
                else if (AngleTo - AngleFrom < 0.0f)
                    NewAngleFrom = AngleFrom - TurnRate; 
                else          
                    NewAngleFrom = AngleFrom + TurnRate;
            }
            Vector3 Translation = mLocation.Translation;
            mLocation = Matrix.CreateRotationZ(NewAngleFrom);
            mLocation.Translation = Translation;
        }
        public void ModifyTargetPosToAvoidCrease()
        {
            Vector3 CheckDir = mTargetPos - GetPos();
            Vector3 ToOpp = mOpposition.mOurGoal - GetPos();
            Vector3 ToOur = mOurTeam.mOurGoal - GetPos();
            float LOppGoal = ToOpp.Length();
            float LOurGoal = ToOur.Length();

            float LengthTo = CheckDir.Length();
            if (LengthTo < 1.0f)
                return;

            GameManager.SafeNormalize(ref CheckDir);
            GameManager.SafeNormalize(ref ToOpp);
            GameManager.SafeNormalize(ref ToOur);

            float CheckDot1 = Vector3.Dot(CheckDir, ToOpp);
            if (CheckDot1 > 0.1f && CheckDot1 * LOppGoal < LengthTo)
            {
                float Angle = (float)Math.Acos(CheckDot1);
                float HDist = (float)Math.Sin(Angle) * LOppGoal;
                if (HDist < Game.PitchRend.CreaseRadius + 1.0f)
                {
                    // it's going to hit the crease, so go round it

                    Vector3 LeftDir = new Vector3(-CheckDir.Y, CheckDir.X, 0);
                    Vector3 Cross = Vector3.Cross(CheckDir, ToOpp);
                    if (Cross.Z <= 0)
                    {
                        mTargetPos = mOpposition.mOurGoal + (Game.PitchRend.CreaseRadius + 1.0f) * LeftDir;
                     }
                    else
                    {
                         mTargetPos = mOpposition.mOurGoal - (Game.PitchRend.CreaseRadius + 1.0f) * LeftDir;
                    }

                    // Move it definitely beyond that point.
                    Vector3 NextDir = mTargetPos - GetPos();
                    GameManager.SafeNormalize(ref NextDir);
                    mTargetPos += NextDir;
                }
            }
            CheckDot1 = Vector3.Dot(CheckDir, ToOur);
            if (CheckDot1 > 0.1f && CheckDot1 * LOurGoal < LengthTo)
            {
                float Angle = (float)Math.Acos(CheckDot1);
                float HDist = (float)Math.Sin(Angle) * LOurGoal;
                if (HDist < Game.PitchRend.CreaseRadius + 1.0f)
                {
                    // it's going to hit the crease, so go round it
                    Vector3 LeftDir = new Vector3(-CheckDir.Y, CheckDir.X, 0);
                    Vector3 Cross = Vector3.Cross(CheckDir, ToOur);
                    if (Cross.Z <= 0)
                    {
                        mTargetPos = mOurTeam.mOurGoal + (Game.PitchRend.CreaseRadius + 1.0f) * LeftDir;
                    }
                    else
                    {
                        mTargetPos = mOurTeam.mOurGoal - (Game.PitchRend.CreaseRadius + 1.0f) * LeftDir;
                    }

                    // Move it definitely beyond that point.
                    Vector3 NextDir = mTargetPos - GetPos();
                    GameManager.SafeNormalize(ref NextDir);
                    mTargetPos += NextDir;
                }
            }
        }
        private void UpdateSetPieceTaker()
        {
            if (IsOurSetPiece() && this == mOurTeam.SetPieceTaker)
            {
                mOurTeam.SetSetPieceTakersTargetPosn();
                // because the bounce depends on orientation, don't head for
                // target until man's stopped heading
                if (HasEstablished == false)
                {
                    MovePlayerUnderAIControl();
                    Vector3 TargDist = mTargetPos - GetPos();
                    if (TargDist.LengthSquared() < 0.25f)
                    {
                        Vector3 Dir = Game.GameMan.MatchBall.mPos - GetPos();
                        GameManager.SafeNormalize(ref Dir);
                        float PAngle = (float)Math.Atan2(mLocation.Up.Y, mLocation.Up.X);
                        float DAngle = (float)Math.Atan2(Dir.Y, Dir.X);
                        float Diff = Math.Abs(DAngle - PAngle);
                        if (Diff < 0.1f)
                            HasEstablished = true;
                    }
                }
                else if (mMoveVec.LengthSquared() > 0.5f || mPlayerControlled == -1)
                {
                    MovePlayerUnderAIControl();
                }
            }
        }


        private void UpdateFaceOffTaker()
        {
            if (Game.GameMan.mOfficials.CanITakeSetPiece(false))
            {
                if (mAnimationPlayer.CurrentClip != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp])
                {
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp], 
                        true, false);
                }
                else
                {
                    if (mAnimationPlayer.current.TimeValue.TotalSeconds >
                        mAnimationPlayer.CurrentClip.Duration.TotalSeconds - 0.1f)
                    {
                        mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp], 
                            true, false);
                    }
                }

                double DeltaSecs = (Game.GameMan.GameClockMS -
                    Game.GameMan.mOfficials.FaceOffMS) * 0.001;
              
                float TimeReq = 0.25f + 
                    Game.GameMan.NumFaceOffPressesReq * Game.GameMan.AITimeRandFac * 0.2f;
                if (Game.GameMan.DifficultyLevel != Settings.Difficulty.eEasy)
                    DeltaSecs *= 1.5f;

                if (mPlayerControlled == -1 && mRole != Formation.ePlayerRoles.GoalKeeper)
                {
                    if (DeltaSecs > TimeReq)
                        PlayFaceOff();
                }
                else
                {
                    if ((Actions & (int)ActionBits.eNumptyButton) > 0)
                    {
                        NumFaceOffPresses++;
                        if (NumFaceOffPresses >= Game.GameMan.NumFaceOffPressesReq)
                        {
                            PlayFaceOff();
                        }
                    }
                }
            }
            else
            {
                // moved over from update animation
                if (mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp] &&
                    mAnimationPlayer.BlendOutFactor <= 0.0f)
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp], true, false);

                if (Game.GameMan.mOfficials.CanITakeSetPiece(true))
                {
                    if (Game.GameMan.CanIPlayCommentary(0.3f) &&
                        Game.GameMan.PlayedFaceOffCommentary == false)
                    {
                        Game.GameMan.PlayedFaceOffCommentary = true;
                        Game.GameMan.CommentaryCue = 
                            Game.CommentarySoundBank.GetCue("PreFaceOff");
                        Game.GameMan.CommentaryCue.Play();
                    }

                    if (mPlayerControlled == -1 && mRole != Formation.ePlayerRoles.GoalKeeper)
                    {
                        if (Game.GameMan.SetPieceRand.NextDouble() < 0.0005)
                        {
                            JumpFaceOff();
                        }
                    }
                    else
                    {
                        if ((Actions & (int)ActionBits.eNumptyButton) > 0)
                            JumpFaceOff();
                    }
                }
            }
            ModifyTargetPosToAvoidCrease();
            SetMoveVecFromTargetPos();

            if (mMoveVec.LengthSquared() < 0.1f)
            {
                if (Game.GameMan.GameState == GameManager.eGameState.FaceOff)
                {
                    mState = PlayerState.eFacingOff;
                    if (Game.GameMan.mOfficials.ReadyForFaceoff())
                        mAnimationPlayer.StopOverlay();
                }
            }
            else
                mState = PlayerState.eNormal;

            if (mState == PlayerState.eFacingOff)
            {
                Vector3 Dir = Vector3.Zero;
                if (mShootingUp)
                    Dir.Y = 1;
                else
                    Dir.Y = -1;

                TurnToFace(Dir, 0.1f);
            }
        }
        private void MovePlayerUnderAIControl()
        {
            ModifyTargetPosToAvoidCrease();
            Vector3 Diff = mTargetPos - GetPos();
            Diff.Z = 0.0f;
            float DiffLength = Diff.Length();
            mKickVec = Vector2.Zero;
            if (DiffLength > 0.05f)
            {
                mMoveVec.X = Diff.X; mMoveVec.Y = Diff.Y;
                GameManager.SafeNormalize(ref mMoveVec);
                TurnToFace(Diff, 0.1f);
            }
            else
            {
                Diff = Game.GameMan.MatchBall.mPos - GetPos();
                Diff.Z = 0.0f;
                TurnToFace(Diff, 0.1f);
                mMoveVec = Vector2.Zero;
            }
        }
        public void DropBall()
        {
            if (IHaveTheBall() == false)
                return;
            Vector3 BallVel = Game.GameMan.MatchBall.mVel;
            Vector2 RandomVec = new Vector2(
                (float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f,
                (float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f);
            Game.GameMan.MatchBall.mVel.X = RandomVec.X * 25.0f;
            Game.GameMan.MatchBall.mVel.Y = RandomVec.Y * 25.0f;
            Game.GameMan.MatchBall.mVel.Z = (((float)Game.GameMan.SetPieceRand.NextDouble() - 0.5f) * 8.5f);
            if (mAnimationPlayer.CurrentOverlay != null)
                mAnimationPlayer.StopOverlay();
            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;
            Game.GameMan.MatchBall.LastTouchedBy = this;
            Game.GameMan.MatchBall.LastHeldBy = this;
            // nonplayer circumstances, don't link to a person it can never assist
            Game.GameMan.MatchBall.LastThrownByControllerIndex = -1;
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            Game.GameMan.MatchBall.UpdatePredictedPositions();
            mOurTeam.CheckForPlayerChange(false, mPlayerControlled, this);
        }
        private void JumpFaceOff()
        {
            if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining
                || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame)
                return;

            mOurTeam.TeamStats.NumFaceOffsLost++;
            mOpposition.TeamStats.NumFaceOffsWon++;
            if (mPlayerControlled != -1)
                Game.GameMan.Controllers[mPlayerControlled].ContStats.NumFaceOffsLost++;
            if (mOpposition.NearestPlayer.mPlayerControlled != -1)
                Game.GameMan.Controllers[mOpposition.NearestPlayer.mPlayerControlled].ContStats.NumFaceOffsWon++;

            if (mHome)
            {
                Game.GameMan.mSetPiece = GameManager.eGameState.AwayThrow;
                Game.GameMan.mOfficials.HomeTeamWonFaceOff = false;
                Game.GameMan.GameNet.SendFaceOffResults();
            }
            else
            {
                Game.GameMan.mSetPiece = GameManager.eGameState.HomeThrow;
                if (Game.GameMan.GameType == GameManager.eGameTypes.PassingGame ||
                    Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining ||
                    Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame)
                    Game.GameMan.mSetPiece = GameManager.eGameState.AwayThrow;
                Game.GameMan.mOfficials.HomeTeamWonFaceOff = true;
                Game.GameMan.GameNet.SendFaceOffResults();
            }

            Game.GameMan.mSetPiecePosn.X = Game.PitchRend.WorldDims.X * 0.5f;
            Game.GameMan.mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y * 0.5f;
            Game.GameMan.mOfficials.FaceOffJumped = true;

            if (Game.AudioEnabled)
            {
                if (Game.GameMan.CommentaryCue == null ||
                    Game.GameMan.CommentaryCue.IsPlaying == false)
                {
                    Game.GameMan.CommentaryCue = 
                        Game.CommentarySoundBank.GetCue("JumpedFaceOff");
                    Game.GameMan.CommentaryCue.Play();
                }
            }

            if (Game.GameMan.IndoorGame == false &&
                Game.GameMan.ProGame == false &&
                Game.GameMan.IsTrainingMatch() == false)
                mSinBinTimer = 1000.0f;

            mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], true, false);
            mState = PlayerState.eNormal;

            if (mOpposition.SetPieceTaker != null)
            {
                mOpposition.SetPieceTaker.mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], true, false);
                mOpposition.SetPieceTaker.mState = PlayerState.eNormal;
            }

            // the ref starts a frozen countdown for throwing in!
            Game.GameMan.GameStateChangeTimer = 500;

            Game.GameMan.MatchBall.mHeldBy = null;
            Game.GameMan.GameState = GameManager.eGameState.DelayBeforeSetPiece;
            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;

            if (Game.AudioEnabled)
            {
                Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                Game.GameMan.WhistleCue.Apply3D(Game.mAudioListener,
                    Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                Game.GameMan.WhistleCue.Play();
            }
        }
        private void PlayFaceOff()
        {
            mOpposition.TeamStats.NumFaceOffsLost++;
            mOurTeam.TeamStats.NumFaceOffsWon++;
            if (mPlayerControlled != -1)
                Game.GameMan.Controllers[mPlayerControlled].ContStats.NumFaceOffsWon++;

                mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], true, false);
                mState = PlayerState.eNormal;

            if (mOpposition.SetPieceTaker != null)
            {
                mOpposition.SetPieceTaker.FreezeTime = 1.0f;
                mOpposition.SetPieceTaker.mState = PlayerState.eNormal;
                float Rand = (float)Game.GameMan.SetPieceRand.NextDouble();
                if (Rand < 0.1f)
                {
                    mOpposition.SetPieceTaker.FallOver(GetPos());
                }
                else if (Rand < 0.3f)
                {
                    Vector3 Dir = mOpposition.SetPieceTaker.GetPos() - GetPos();
                    Dir += mOpposition.SetPieceTaker.GetPos();
                    mOpposition.SetPieceTaker.FallOver(Dir);
                }
                else
                {
                    mOpposition.SetPieceTaker.mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], true, false);
                    mOpposition.SetPieceTaker.mAnimationPlayer.FadeOverTime = 0.6f;
                }

                if (mOpposition.SetPieceTaker.mPlayerControlled != -1)
                    Game.GameMan.Controllers[mOpposition.SetPieceTaker.mPlayerControlled]
                        .ContStats.NumFaceOffsLost++;
            }

            if (mHome)
            {
                Game.GameMan.mOfficials.HomeFaceOffMS = Game.GameMan.GameClockMS;
                Game.GameMan.mOfficials.HomeTeamWonFaceOff = true;
                Game.GameMan.mOfficials.HomeTeamStoppedFOClock = true;
            }
            else
            {
                Game.GameMan.mOfficials.AwayFaceOffMS =
                    Game.GameMan.GameClockMS;
                Game.GameMan.mOfficials.HomeTeamWonFaceOff = false;
                Game.GameMan.mOfficials.AwayTeamStoppedFOClock = true;
            }
            Game.GameMan.GameNet.SendFaceOffResults();
            CheckForStateChange(false);

            Vector3 Diff;
            Diff.X = Game.GameMan.MatchBall.mPos.X - GetPos().X;
            Diff.Y = Game.GameMan.MatchBall.mPos.Y - GetPos().Y;

            Game.GameMan.MatchBall.LastThrowWasAShot = false;
            Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateHeld;
            Game.GameMan.MatchBall.mHeldBy = this;
            Game.GameMan.MatchBall.LastTouchedBy = this;
            Game.GameMan.MatchBall.LastHeldBy = this;
            mKickVec = mLastKickVec = Vector2.Zero;
            mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eGroundBall], true, false);
            mAnimationPlayer.StopOverlay();
            Game.GameMan.MatchBall.LastThrownByControllerIndex = mPlayerControlled;
            Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
            Game.GameMan.PostFaceOffPickUp = true;
            if (mRole != Formation.ePlayerRoles.GoalKeeper)
                mHoldBallTimer = 500 + Game.GameMan.SetPieceRand.NextDouble() * 1500.0f;
            else
                mHoldBallTimer = 500 + Game.GameMan.SetPieceRand.NextDouble() * 1500.0f;

            if (Game.GameMan.CanIPlayCommentary(0.3f))
            {
                if (mOurTeam.NumHumanPlayers > 0)
                {
                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("PostFaceOffPlayerWon");
                    Game.GameMan.CommentaryCue.Play();
                }
                else
                {
                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("PostFaceOffPlayerLost");
                    Game.GameMan.CommentaryCue.Play();
                }
            }
        }
        public bool IsAttacker()
        {
            if (mRole == Formation.ePlayerRoles.Forward)
                return (true);
            return (false);
        }
        public bool IsDefenderOrGoalKeeper()
        {
            if (mRole == Formation.ePlayerRoles.GoalKeeper ||
                mRole == Formation.ePlayerRoles.Defender)
                return (true);
            return (false);
        }
        public bool IsDefender()
        {
            if (mRole == Formation.ePlayerRoles.Defender)
                return (true);
            return (false);
        }
        public bool IsGoalkeeper()
        {
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
                return (true);
            return (false);
        }
        public bool IsMiddie()
        {
            if (mRole == Formation.ePlayerRoles.Transition)
                return (true);
            return (false);
        }

        private bool CheckForKeeperCatch(ref bool BounceOff)
        {
            if (DisableKeepers)
                return (false);

            if (mRole != Formation.ePlayerRoles.GoalKeeper)
                return (false);

            if (Game.GameMan.MatchBall.LastThrowWasAShot == false)
                return (false);
            if (Game.GameMan.MatchBall.LastTouchedBy == this)
            {
                if (Game.GameMan.MatchBall.mVel.LengthSquared() > 3.0f * 3.0f)
                    return (false);
            }

            Vector3 BallMovt = (Game.GameMan.MatchBall.mPos - Game.GameMan.MatchBall.mPrevPos);
            Vector3 BallToKeeper = GetPos() - Game.GameMan.MatchBall.mPrevPos;
            float BKLen = BallToKeeper.Length();
            float BMLen = BallMovt.Length();
            BallMovt /= BMLen;
            float DotTime = 0;
            float Dot = Vector3.Dot(BallMovt, BallToKeeper);

            float Dist;
            if (Dot < 0.0f)
            {
                Vector3 IPoint = Game.GameMan.MatchBall.mPrevPos;
                IPoint.Z = 0;
                Vector3 DV = GetPos() - IPoint;
                Dist = DV.Length();
            }
            else
            {
                DotTime = Dot;
                if (Dot > BMLen)
                {
                    Vector3 IPoint = Game.GameMan.MatchBall.mPos;
                    IPoint.Z = 0;
                    Vector3 DV = GetPos() - IPoint;
                    Dist = DV.Length();
                }
                else
                {
                    Vector3 IPoint = Game.GameMan.MatchBall.mPrevPos +
                        DotTime * BallMovt;
                    IPoint.Z = 0;
                    Vector3 DV = GetPos() - IPoint;
                    Dist = DV.Length();
                }
            }

            float KeeperRadius = 0.5f;
            if (mSaveTimer > 0.0f)
                KeeperRadius += 0.25f;
            else if (mSaveTimer > -(0.5f))
                KeeperRadius -= 0.15f;

            float AccuracyBonus = Info.mShotAccuracy / 8.0f;
            KeeperRadius += AccuracyBonus;

            if (Game.GameMan.MatchBall.LastThrowWasAShot)
            {
                float ShotDistFromGoal = (Game.GameMan.MatchBall.LastShotPos - mOurTeam.mOurGoal).Length();
                if (ShotDistFromGoal < 25.0f)
                {
                    KeeperRadius -= 0.2f * (25.0f - ShotDistFromGoal) / 25.0f;
                }

                if (Dist < KeeperRadius && KeeperRadius - Dist < (KeeperRadius * 2.0f / 3.0f))
                {
                    BounceOff = true;
                }
            }
            if (Dist < KeeperRadius)
            {
                if (Game.GameMan.CanIPlayCommentary(1.0f))
                {
                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("GenericSave");
                    Game.GameMan.CommentaryCue.Play();                    
                }
                {
                    return (true);
                }

            }
            return false;
        }
        private bool IsAShotWeShouldbeChecking()
        {
            if (Game.GameMan.MatchBall.LastThrowWasAShot && mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                return (true);
            }
            return (false);
        }
        private bool MirrorCatchOverlay()
        {
            Vector3 Diff = Game.GameMan.MatchBall.mPos - GetPos();
            Diff.Z = 0.0f;
            GameManager.SafeNormalize(ref Diff);
            float PositionOnGoalLine = Vector3.Dot(Diff, GetLocation().Left);
            if (PositionOnGoalLine > 0.0f)
                return (true);
            return (false);
        }
        private void PlayAppropriateCatchAnim()
        {
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                if (((int)mAnimationPlayer.CurrentClip.Flags & 32) > 0)
                    return;
                if (Game.GameMan.MatchBall.mPos.Z < 0.5f && 
                    Game.GameMan.MatchBall.mVel.LengthSquared() > 4.0f * 4.0f)
                {
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eKneedrop], true, false);
                    return;
                }
                if (MirrorCatchOverlay() == true)
                {
                    mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eGoalieBlockElbow], 
                        true);
                }
                else
                {
                    mAnimationPlayer.StopOverlay();
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eGoalieBlockElbow],
                        true, false);
                }
            }
            else
            {
                mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetCatchAnimFromBallHeight()],
                    MirrorCatchOverlay());
            }
        }
        private int GetCatchAnimFromBallHeight()
        {
            if (mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                mAnimationPlayer.StopOverlay();
                if (Game.GameMan.MatchBall.mPos.Z > 1.8f) 
                    return ((int)PlayerRenderer.PlayerAnimations.eGoalieBlockHi);
                if (Game.GameMan.MatchBall.mPos.Z > 0.9f)
                    return ((int)PlayerRenderer.PlayerAnimations.eCatch);
                return((int)PlayerRenderer.PlayerAnimations.eGoalieBlockLo);
            }
            else
            {
                if (Game.GameMan.MatchBall.mPos.Z > 2.0f)
                    return ((int)PlayerRenderer.PlayerAnimations.eCatchHi);
                if (Game.GameMan.MatchBall.mPos.Z > 1.4f)
                    return ((int)PlayerRenderer.PlayerAnimations.eCatch);
                if (Game.GameMan.MatchBall.mPos.Z > 0.5f)
                    return ((int)PlayerRenderer.PlayerAnimations.eCatchLow);
            }
            return((int)PlayerRenderer.PlayerAnimations.eGroundBallOneHanded);
        }

        private void CheckForCatchBall()
        {
            if (mState == PlayerState.eDecked || FreezeTime > 0.0f)
                return;
            if (Game.GameMan.GameState != GameManager.eGameState.InPlay && 
                IsOurSetPiece() == false)
                return;
            if (Game.GameMan.GameState == GameManager.eGameState.DelayBeforeSetPiece)
                return;
            if (Game.GameMan.mOfficials.CanITakeSetPiece(false) == false)
                return;

            if (this != Game.GameMan.MatchBall.mHeldBy && Game.GameMan.MatchBall.mState ==
                Ball.BallStates.BallStateNormal)
            {
                if (Game.CurrentGameTime.TotalGameTime.TotalSeconds -
                            Game.GameMan.MatchBall.LastTouchedAtTime > 0.25f /*Catch Delay*/
                            || mOurTeam.LastPassTarget == this ||
                            mRole == Formation.ePlayerRoles.GoalKeeper)
                {
                    if (mRole == Formation.ePlayerRoles.GoalKeeper &&
                        Game.GameMan.MatchBall.LastTouchedBy == this)
                    {
                        if (Game.CurrentGameTime.TotalGameTime.TotalSeconds -
                            Game.GameMan.MatchBall.LastTouchedAtTime < 0.25f /* Keeper delay */)
                            return;
                    }

                    Vector3 Diff = Game.GameMan.MatchBall.mPos - GetPos();
                    if (Diff.Z < 3.0f) Diff.Z = 0;
                    float Dist = Diff.Length();
                    bool BounceOff = false;
                    if ((Dist < 1.3f && IsAShotWeShouldbeChecking() == false) ||
                        CheckForKeeperCatch(ref BounceOff) == true)
                    {
                        if (mSinBinTimer == 999.0)
                            mSinBinTimer = 0;

                        double Rand;
                        double SinceLastContact = Game.CurrentGameTime.TotalGameTime.TotalSeconds -
                            LastContactTime;
                        double BaseChance = 0.0f;

                        Rand = Game.GameMan.SetPieceRand.NextDouble();

                        if (Game.GameMan.MatchBall.mHeldBy == null && 
                            Game.GameMan.GameState == GameManager.eGameState.InPlay)
                        {
                            BaseChance = 0.0f;

                            if (SinceLastContact < 0.5f)
                                BaseChance += 0.4f * ((0.5f - SinceLastContact) / 
                                    0.5f);
                            BaseChance /= UpgradeFactor(Equipment.EquipmentType.eHead);

                            if (Rand < BaseChance)
                            {
                                if (mAnimationPlayer.CurrentOverlay == null ||
                                    ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0)
                                {
                                    PlayAppropriateCatchAnim();
                                }

                                double BounceRandomizer = Game.GameMan.SetPieceRand.NextDouble();
                                Matrix RandomZ = Matrix.CreateRotationZ((float)((BounceRandomizer - 0.5) * Math.PI));
                                GameManager.SafeNormalize(ref Diff);
                                Diff = Vector3.Transform(Diff, RandomZ);
                                float MoveSpeed = (float)Game.GameMan.SetPieceRand.NextDouble()*10.0f;
                                Game.GameMan.MatchBall.mVel += mPlayerVel + Diff*(10.0f + MoveSpeed);
                                Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                                Game.GameMan.MatchBall.LastTouchedBy = this;
                                return;
                            }
                            else
                            {
                                if (Game.GameMan.MatchBall.LastHeldBy != null &&
                                    Game.GameMan.MatchBall.LastHeldBy.mHome != mHome)
                                {
                                    Game.GameMan.ReSetShotClock();
                                }

                                mOurTeam.TeamStats.NumGroundBallsPickedUp++;
                                if (mPlayerControlled != -1)
                                    Game.GameMan.Controllers[mPlayerControlled].ContStats.NumGroundBallsPickedUp++;
                                mNoPassTimer = 1.0f; // 1s passing ban.

                                mOurTeam.DoTopLevelAI(Team.GameEvent.GroundBallPickup, mHome);
                                mOpposition.DoTopLevelAI(Team.GameEvent.GroundBallPickup, mHome);

                                // check for comment
                                if (Game.GameMan.MatchBall.LastTouchedBy.mHome != mHome &&
                                    Game.GameMan.CanIPlayCommentary(0.3f) &&
                                    Game.GameMan.PostFaceOffPickUp &&
                                    Game.GameMan.MatchBall.BounceCount >= 3)
                                {
                                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("GroundBallPickedUp");
                                    Game.GameMan.CommentaryCue.Play();
                                }
                            }
                        }
                        else
                        {
                            if (this != mOurTeam.LastPassTarget)
                                BaseChance = 0.2f;

                            if (SinceLastContact < 0.75f)
                                BaseChance += 0.3f * ((0.75f - SinceLastContact) / 0.75f);

                            BaseChance /= UpgradeFactor(Equipment.EquipmentType.eHead);

                            // AI more likely to get a deflection off
                            // defending
                            if (!mOurTeam.WeHaveOrHadTheBall() && 
                                mRole != Formation.ePlayerRoles.GoalKeeper &&
                                Game.GameMan.GameState == GameManager.eGameState.InPlay)
                            {
                                BaseChance *= 2.0f;
                            }

                            if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
                            {
                                if (BounceOff)
                                {
                                    double RandomAngle = (float)Game.GameMan.SetPieceRand.NextDouble() * 0.2f;

                                    Vector3 Dir;
                                    Vector3 ShotPos = Game.GameMan.MatchBall.LastShotPos - 
                                        Game.GameMan.MatchBall.mPos;
                                    if (ShotPos.LengthSquared() < 0.01f)
                                    {
                                        Vector3 ShotDir = ShotPos;
                                        GameManager.SafeNormalize(ref ShotDir);
                                        ShotPos = GetPos() - Game.GameMan.MatchBall.mPos;
                                        if (ShotPos.LengthSquared() > 0.01f)
                                            GameManager.SafeNormalize(ref ShotPos);
                                    }
                                    Dir = ShotPos;

                                    Matrix RandomZ = Matrix.CreateRotationZ((float)((RandomAngle - 0.1f) * 2 * Math.PI));
                                    Dir = Vector3.Transform(Dir, RandomZ);

                                    RandomAngle = (float)Game.GameMan.SetPieceRand.NextDouble()*0.2f;
                                    Matrix RandomX = Matrix.CreateRotationX((float)((RandomAngle - 0.1f) * 2 * Math.PI));
                                    Dir = Vector3.Transform(Dir, RandomX);

                                    GameManager.SafeNormalize(ref Dir);
                                    float NSpeed = Game.GameMan.MatchBall.mVel.Length() * 
                                        (0.05f + 0.3f * 
                                        (float)Game.GameMan.SetPieceRand.NextDouble());
                                    Game.GameMan.MatchBall.mVel = Dir * NSpeed;

                                    Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                                    Game.GameMan.MatchBall.LastTouchedBy = this;
                                    if (mAnimationPlayer.CurrentOverlay == null ||
                                        ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0)
                                    {
                                        PlayAppropriateCatchAnim();
                                    }

                                    if (Game.GameMan.MatchBall.LastThrowWasAShot)
                                    {
                                        mOurTeam.TeamStats.NumSaves += 1;
                                        Stats.NumSaves += 1;

                                        if (mSaveTimer > 0.0f && mOurTeam.mSaveControllerIndex != -1)
                                            Game.GameMan.Controllers[mOurTeam.mSaveControllerIndex].ContStats.NumSaves += 1;
                                    }
                                    return;
                                }

                                if (Rand < BaseChance)
                                {
                                    double RandomAngle = (float)Game.GameMan.SetPieceRand.NextDouble();
                                    Matrix RandomZ = Matrix.CreateRotationZ((float)((RandomAngle - 0.5) * 2 * Math.PI));
                                    GameManager.SafeNormalize(ref Diff);
                                    Diff = Vector3.Transform(Diff, RandomZ);
                                    float MoveSpeed = (float)Game.GameMan.SetPieceRand.NextDouble() * 10.0f;

                                    Game.GameMan.MatchBall.mVel += mPlayerVel + Diff*(10.0f + MoveSpeed);
                                    Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                                    Game.GameMan.MatchBall.LastTouchedBy = this;
                                    if (mAnimationPlayer.CurrentOverlay == null || 
                                        ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0)
                                    {
                                        PlayAppropriateCatchAnim();
                                    }
                                    return;
                                }

                                if (Game.GameMan.MatchBall.LastHeldBy.mHome == mHome)
                                {
                                    if (Game.GameMan.MatchBall.LastThrowWasAShot == false)
                                    {
                                        if (Game.GameMan.MatchBall.LastThrownByControllerIndex != -1)
                                        {
                                            mOurTeam.TeamStats.NumPassesCompleted++;
                                            Game.GameMan.Controllers[Game.GameMan.MatchBall.LastThrownByControllerIndex]
                                                .ContStats.NumPassesCompleted++;
                                        }
                                        else
                                        if (mOurTeam.NumHumanPlayers == 0)
                                        {
                                            mOurTeam.TeamStats.NumPassesCompleted++;
                                        }

                                        if (Game.GameMan.GameType == GameManager.eGameTypes.PassingGame &&
                                            mNextPassGamePassTarget)
                                        {
                                            Game.GameMan.UpdatePassClock(0.5f);
                                            Game.GameMan.SetNextPassGamePassTarget(this);
                                        }

                                        mOurTeam.DoTopLevelAI(Team.GameEvent.PassCompleted, mHome);
                                        mOpposition.DoTopLevelAI(Team.GameEvent.PassCompleted, mHome);

                                        mOurTeam.NumPassesInARowCompleted++;
                                        if (mOurTeam.NumPassesInARowCompleted >= 3)
                                        {
                                            if (Game.GameMan.SetPieceRand.NextDouble() <
                                                mOurTeam.NumPassesInARowCompleted / 6.0)
                                            {
                                                if (Game.GameMan.CanIPlayCommentary(0.3f))
                                                {
                                                    mOurTeam.NumPassesInARowCompleted = 0;
                                                    Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("GoodPassingOffence");
                                                    Game.GameMan.CommentaryCue.Play();
                                                }
                                                else
                                                {
                                                    mOurTeam.NumPassesInARowCompleted = 0;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Game.GameMan.ReSetShotClock();
                                    mOurTeam.DoTopLevelAI(Team.GameEvent.Interception, mHome);
                                    mOpposition.DoTopLevelAI(Team.GameEvent.Interception, mHome);
                                    

                                    mNoPassTimer = 1.0f; // 1s passing ban- intercepted
                                    if (Game.GameMan.CanIPlayCommentary(0.3f))
                                    {
                                        Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue("PassIntercepted");
                                        Game.GameMan.CommentaryCue.Play();
                                    }
                                }
                            }
                            else
                            {
                                // ref whistles when the ball is taken outside of play
                                 if (Game.AudioEnabled)
                                 {
                                        Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                                        Game.GameMan.WhistleCue.Apply3D(Game.mAudioListener,
                                            Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter);
                                        Game.GameMan.WhistleCue.Play();
                                 }
                            }
                        }

                        // enact any completion
                        if (mRole == Formation.ePlayerRoles.GoalKeeper && Game.GameMan.MatchBall.LastThrowWasAShot)
                        {
                            mOurTeam.TeamStats.NumSaves += 1;
                            Stats.NumSaves += 1;

                            if (mSaveTimer > 0.0f && mOurTeam.mSaveControllerIndex != -1)
                                Game.GameMan.Controllers[mOurTeam.mSaveControllerIndex].ContStats.NumSaves += 1;

                        }

                        Game.GameMan.MatchBall.AssistControllerIndex = Game.GameMan.MatchBall.LastThrownByControllerIndex;
                        Game.GameMan.MatchBall.AssistPlayer = Game.GameMan.MatchBall.LastHeldBy;

                        Game.GameMan.MatchBall.LastThrowWasAShot = false;

                        Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateHeld;
                        Game.GameMan.MatchBall.mHeldBy = this;
                        Game.GameMan.MatchBall.LastTouchedBy = this;
                        Game.GameMan.MatchBall.LastHeldBy = this;
                        mKickVec = mLastKickVec = Vector2.Zero;
                        if (Game.GameMan.GameState != GameManager.eGameState.InPlay)
                        {
                            mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eGroundBall], true, false);
                            mAnimationPlayer.StopOverlay();
                        }
                        else
                            if (mAnimationPlayer.CurrentOverlay == null ||
                                ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0)
                            {
                                PlayAppropriateCatchAnim();
                            }
                       
                        Game.GameMan.MatchBall.LastThrownByControllerIndex = mPlayerControlled;
                        Game.GameMan.MatchBall.LastTouchedAtTime = Game.CurrentGameTime.TotalGameTime.TotalSeconds;
                        Game.GameMan.PostFaceOffPickUp = true;
                        if (mRole != Formation.ePlayerRoles.GoalKeeper)
                            mHoldBallTimer = 500 + Game.GameMan.SetPieceRand.NextDouble() * 1500.0f;
                        else
                            mHoldBallTimer = 500 + Game.GameMan.SetPieceRand.NextDouble() * 1500.0f;

                        CheckForStateChange(true);
                    }
                }
            }
        }


        public void FindDefensivePosition(bool IsSupporting)
        {
            if (mOurTeam.NearestPlayer.mPursuitTimer > 0.0f &&
                Game.GameMan.MatchBall.mHeldBy.mStutterStepTimer > 0.0f)
            {
                mOurTeam.NearestPlayer.mPursuitTimer = 0;
            }
            // Different strata of defenders are "underneath" the ball, get in-between the ball and
            // the goal, 
            Vector3 GoalProp = Game.GameMan.MatchBall.mPos - mOurTeam.mOurGoal;
            Vector3 BallDist = Game.GameMan.MatchBall.mPos - GetPos();
            Vector3 GoalToPlayer = GetPos() - mOurTeam.mOurGoal;
            float GoalToPlayerLength = GoalToPlayer.Length();
            float BallToGoalLength = GoalProp.Length();
            float DistFromBall = BallDist.Length();

            GoalProp /= BallToGoalLength;
            float FactorMod = 1.0f;
            if (BallToGoalLength < 15.0f)
                FactorMod = BallToGoalLength / 15.0f;

            if (mOurTeam.NearestPlayer.mPursuitTimer > 0.0f)
            {
                DontSlowToTarget = true;
                FactorMod = 0.0f;
            }
            // want it to be on the line between the ball and the goal
            mTargetPos = Game.GameMan.MatchBall.mPos;
            mTargetPos -= FactorMod * 2.5f * GoalProp;

            // you're either stutter stepping or the ghost defence won't do anything
            if (Game.GameMan.MatchBall.mHeldBy.mStutterStepTimer > 0.0f)
            {
                mTargetPos += 0.5f*(Game.GameMan.MatchBall.mHeldBy.mStutterVel*5.0f*
                      (float)Game.GameMan.MatchBall.mHeldBy.mStutterStepTimer - mPlayerVel);
            }
            else
            {
                mTargetPos += 0.5f*(Game.GameMan.MatchBall.mHeldBy.mPlayerVel - mPlayerVel);
            }
            mTargetPos.Z = 0;
            // move directly beside the nearest, if supporting
            if (IsSupporting == true
                && mOurTeam.NearestPlayer.mPursuitTimer <= 0
                && this != mOurTeam.NearestPlayer && mOurTeam.NearestPlayer.mOnAMission)
            {
                Vector3 PosVectorDiff = mTargetPos - mOurTeam.NearestPlayer.mTargetPos;
                if (PosVectorDiff.LengthSquared() < 3.5f * 3.5f)
                {
                    Vector3 ToNearestPlayer = GetPos() - mOurTeam.NearestPlayer.GetPos();
                    if (ToNearestPlayer.LengthSquared() < 5.0f * 5.0f)
                    {

                        // Continue with same basic plan
                        Vector3 BallDistNorm = Game.GameMan.MatchBall.mPos - mTargetPos;

                        BallDistNorm.Z = 0.0f;
                        GameManager.SafeNormalize(ref BallDistNorm);

                        Vector3 Up = new Vector3(-BallDistNorm.Y, BallDistNorm.X, 0);
                        
                        Vector3[] TestPoss = new Vector3[2];

                        TestPoss[0] = mTargetPos + Up * 1.0f;
                        TestPoss[1] = mTargetPos - Up * 1.0f;

                        Vector3 DiffToPos0 = GetPos() - TestPoss[0];
                        float Weight = DiffToPos0.LengthSquared() + 
                            (mOurTeam.NearestPlayer.GetPos() - TestPoss[1]).LengthSquared();

                        Vector3 DiffToPos1 = GetPos() - TestPoss[1];
                        float Weight2 = DiffToPos1.LengthSquared() + 
                            (mOurTeam.NearestPlayer.GetPos() - TestPoss[0]).LengthSquared();

                        if (Weight < Weight2)
                        {
                            mTargetPos = TestPoss[0];
                            mOurTeam.NearestPlayer.mTargetPos = TestPoss[1];
                        }
                        else
                        {
                            mTargetPos = TestPoss[1];
                            mOurTeam.NearestPlayer.mTargetPos = TestPoss[0];
                        }
                    }
                }
            }

            ClampTargetPosToPitch();
        }

        private int GetAnimForSpeed()
        {
            if (mStutterStepTimer > 0.0f)
            {
                return ((int)PlayerRenderer.PlayerAnimations.eStutterStep);
            }
            if (mSwimMoveTimer > 0.0f)
            {
                return ((int)PlayerRenderer.PlayerAnimations.eSwimDodge);
            }
            if (IHaveTheBall())
            {
                if (IsDefenderOrGoalKeeper() == false && (Actions & (int)ActionBits.eSprint) > 0)
                {
                    return ((int)PlayerRenderer.PlayerAnimations.eSpeedBurst_Cradle);
                }

                float Speed = mPlayerVel.Length();
                if (Speed > 5.5f)
                {
                    if (UseCradle2())
                        return ((int)PlayerRenderer.PlayerAnimations.eCradle2);
                    return ((int)PlayerRenderer.PlayerAnimations.eCradle1);
                }
                if (Speed > 1.5f)
                    return ((int)PlayerRenderer.PlayerAnimations.eWalk);

                return ((int)PlayerRenderer.PlayerAnimations.eIdle);
            }
            else
            {
                if (IsDefenderOrGoalKeeper() == false && (Actions & (int)ActionBits.eSprint) > 0)
                    return ((int)PlayerRenderer.PlayerAnimations.eSpeedBurst);

                float Speed = mPlayerVel.Length();
                if (Speed > 5.5f)
                    return ((int)PlayerRenderer.PlayerAnimations.eRun);
                if (Speed > 1.5f)
                    return ((int)PlayerRenderer.PlayerAnimations.eWalk);

                if (mRole == Formation.ePlayerRoles.GoalKeeper)
                {
                    if (mOpposition.WeHaveOrHadTheBall())
                        return ((int)PlayerRenderer.PlayerAnimations.eGoalieIdle);
                    return ((int)PlayerRenderer.PlayerAnimations.eIdle);
                }
                return ((int)PlayerRenderer.PlayerAnimations.eIdle);
            }
        }
        public bool CurrentlyMirrored()
        {
            // this function determines which pass hand should be mirrored
            if (mAnimationPlayer.CurrentOverlay != null)
                return (mAnimationPlayer.Overlay.Mirrored);
            return (MirrorOverlay());
        }
        private bool UseCradle2()
        {
            // check that the hands are more-or-less behind the man.

            Vector2 StickPos = mStickPhysBody.DerivedPosition - mPhysBody.DerivedPosition;
            GameManager.SafeNormalize(ref StickPos);
            float Dot = StickPos.X * mLocation.Up.X + StickPos.Y * mLocation.Up.Y;
            if (Dot < -0.5f)
                return true;
            return (false);
        }
        public bool MirrorOverlay()
        {
            if (Info.mLeftHanded)
                return (true);
            return (false);
        }
        private int GetStickCheckAnim()
        {
            double Dval = Game.GameMan.SetPieceRand.NextDouble();

            if (Dval < 0.5)
                return ((int)PlayerRenderer.PlayerAnimations.eStickCheckSide);
            else if (Dval < 0.8)
                return((int)PlayerRenderer.PlayerAnimations.eStickCheckOver);
            return((int)PlayerRenderer.PlayerAnimations.eStickCheckUnder);
        }
        private void SetOverlayAccordingToStickPos()
        {
            if (((int)mAnimationPlayer.CurrentClip.Flags & 8) == 0)
                return;

            if (FreezeTime > 0.0f)
                return;

            if (mState == PlayerState.eNormal)
            {
                if (IHaveTheBall())
                {
                    if ((Actions & (int)ActionBits.eNumptyButton) > 0)
                    {
                        if (mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickFake])
                            mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickFake], MirrorOverlay());
                        return;
                    }
                }
                else
                {
                    if ((Actions & (int)ActionBits.eBodyCheck) > 0)
                    {
                        if (mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePush])
                            mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePush], MirrorOverlay());
                        return;
                    }
                    else if ((Actions & (int)ActionBits.eOneHandedStickCheck) > 0)
                    {
                        if (mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eOneHandedStickCheck])
                            mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eOneHandedStickCheck], MirrorOverlay());
                        return;
                    }
                    else if ((Actions & (int)ActionBits.eNumptyButton) > 0)
                    {
                        if (mAnimationPlayer.CurrentOverlay == null)
                        {
                            if (MirrorOverlay())
                                mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch], true);
                            else
                                mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetStickCheckAnim()], false);
                        }
                        else if (((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0)
                        {
                            if (MirrorOverlay() == mAnimationPlayer.Overlay.Mirrored)
                                mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetStickCheckAnim()], MirrorOverlay());
                            else
                                mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch], MirrorOverlay());
                        }
                        else if (mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch] &&
                            mAnimationPlayer.Overlay.IsBlendingIn() == false)
                        {
                            mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetStickCheckAnim()],
                                MirrorOverlay());
                        }
                    }
                }
            }
            else
            {
                if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateNormal &&
                    Game.GameMan.MatchBall.mVel.LengthSquared() > 3.0f * 3.0f)
                {
                    if (mAnimationPlayer.CurrentOverlay == null ||
                        ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0)
                    {
                        if (mTimeToBall < 0.3f)
                        {
                            PlayAppropriateCatchAnim();
                        }
                    }
                }

                if (MirrorOverlay())
                {
                    if (mAnimationPlayer.CurrentOverlay != null &&
                        mAnimationPlayer.Overlay.Mirrored == false)
                    {
                        if (((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0 ||
                            mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch])
                            mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch], true);
                    }
                    else if (mAnimationPlayer.CurrentOverlay == null ||
                        (((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0 &&
                        mAnimationPlayer.Overlay.Mirrored == false))
                    {
                        mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetAnimForSpeed()], true);
                    }
                    else if (mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch] &&
                        mAnimationPlayer.Overlay.IsBlendingIn() == false)
                    {
                        mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetAnimForSpeed()], true);
                    }
                    if (mAnimationPlayer.CurrentOverlay != null && 
                        ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0 &&
                        mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[GetAnimForSpeed()])
                    {
                        mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetAnimForSpeed()],
                            true);
                    }
                }
                else
                {
                    if (mAnimationPlayer.CurrentOverlay != null &&
                        mAnimationPlayer.Overlay.Mirrored)
                    {
                        if (((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0 ||
                            mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch])
                            mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch], false);
                    }
                    else if (mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStickSwitch] &&
                        mAnimationPlayer.Overlay.IsBlendingIn() == false)
                    {
                        mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetAnimForSpeed()], false);
                    }
                    if (mAnimationPlayer.CurrentOverlay != null && 
                        ((int)mAnimationPlayer.CurrentOverlay.Flags & 8) > 0 &&
                        mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[GetAnimForSpeed()])
                    {
                        mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetAnimForSpeed()], false);
                    }
                }
            }
        }
        public bool PlayingAPushAnim()
        {
            if (mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePush])
                return (true);
            if (mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePush])
                return (true);
            return (false);
        }
        private void SetMoveVecFromAnim()
        {
            AnimationClip ACurr = mAnimationPlayer.CurrentClip;
            Vector2 OrigVel = mMoveVec;
            mMoveVec = Vector2.Zero;

            if (((int)mAnimationPlayer.CurrentClip.Flags & 64) == 0 &&
                mAnimationPlayer.CurrentOverlay != null)
            {
                ACurr = mAnimationPlayer.CurrentOverlay;
            }

            if (ACurr == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eDiveShot] ||
                mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eDiveShotL])
            {
                if (mAnimationPlayer.current.TimeValue.TotalSeconds > 0.2f && mAnimationPlayer.current.TimeValue.TotalSeconds < mAnimationPlayer.CurrentClip.EventTime.TotalSeconds - 0.2f)
                {
                    Matrix mLocation = GetLocation();
                    Vector3 up = mLocation.Up;
                    mMoveVec.X = up.X * 1.5f;
                    mMoveVec.Y = up.Y * 1.5f;
                }
            }
            else if (ACurr == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePush])
            {
                Vector3 Fwd = GetLocation().Up;
                mMoveVec.X = Fwd.X * 1.5f;
                mMoveVec.Y = Fwd.Y * 1.5f;
            }
            else if (ACurr == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eStutterStep])
            {
                // Reduce from Orig until too high
                if (mStutterStepTimer < 0.25f)
                {
                    float LerpAmount = (float)mStutterStepTimer;
                    if (LerpAmount < 0)
                        LerpAmount = 0;
                    mMoveVec = Vector2.Lerp(OrigVel, SpecMoveDir, LerpAmount);
                }
                else
                {
                    mMoveVec.X = SpecMoveDir.X; mMoveVec.Y = SpecMoveDir.Y;
                }
            }
            else if (ACurr == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eSwimDodge])
            {
                if (mSwimMoveTimer < 0.25f)
                {
                    float LerpAmount = (float)mSwimMoveTimer;
                    if (LerpAmount < 0) LerpAmount = 0;
                    mMoveVec = Vector2.Lerp(OrigVel, SpecMoveDir, LerpAmount);
                }
                else
                {
                    mMoveVec.X = SpecMoveDir.X; mMoveVec.Y = SpecMoveDir.Y;
                }
            }
        }
        private void UpdatePlayerControlled()
        {

            mLocation.M41 = mPhysBody.DerivedPosition.X;
            mLocation.M42 = mPhysBody.DerivedPosition.Y;
            mPlayerControlledTime += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            ReadController();

            if (mPushTimer > 0.0f)
            {
                if (Game.GameMan.MatchBall.mHeldBy != null && 
                    mOurTeam.WeHaveOrHadTheBall() == false)
                {
                    Vector3 Dir = Game.GameMan.MatchBall.mHeldBy.GetPos() - GetPos();
                    GameManager.SafeNormalize(ref Dir);
                    Vector3 MoveVec = new Vector3(mMoveVec, 0);
                    float Dot = Vector3.Dot(MoveVec, Dir);
                    if (Dot > 0.2f || MoveVec.LengthSquared() < 0.3f * 0.3f)
                    {
                        mMoveVec.X = Dir.X; mMoveVec.Y = Dir.Y;
                    }
                }
                else if (IHaveTheBall() == true)
                {
                    Vector3 Dir = mOpposition.NearestPlayer.GetPos() - GetPos();
                    GameManager.SafeNormalize(ref Dir);
                    Vector3 MoveVec = new Vector3(mMoveVec, 0);
                    float Dot = Vector3.Dot(MoveVec, Dir);
                    if (Dot > 0.2f || MoveVec.LengthSquared() < 0.3f * 0.3f)
                    {
                        mMoveVec.X = Dir.X; mMoveVec.Y = Dir.Y;
                    }
                }
            }
            UpdatePlayerFaceOffTaking();
            UpdatePlayerSetPieceTaking();
            CheckForLegalSetPiecePosition();
            Vector3 LocationCopy = mLocation.Translation;
            if (Game.GameMan.GameState == GameManager.eGameState.InPlay)
            {

                DontSlowToTarget = true;
            }

            if ((Game.GameMan.GameState == GameManager.eGameState.InPlay && 
                Game.GameMan.MatchBall.mState != 
                        Ball.BallStates.BallStateHeld && this == 
                        mOurTeam.LastPassTarget))
            {
                Vector3 Diff = mIntersectPos - LocationCopy;
                float Dist = Diff.Length();
                if (Dist > 0.05f)
                {
                    mMoveVec.X = Diff.X; mMoveVec.Y = Diff.Y;
                    GameManager.SafeNormalize(ref mMoveVec);
                }
            }

            // replace with move vec
            bool OverriddenTarget = false;
            if (Game.GameMan.GameState == GameManager.eGameState.AwayCelebration || 
                Game.GameMan.GameState == GameManager.eGameState.HomeCelebration)
            {
                SetMoveVecFromTargetPos();
            }

            if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld &&
                    Game.GameMan.MatchBall.mHeldBy.mHome != mHome)
            {
                if ((Actions & (int)ActionBits.eDefendButton) > 0
                    || (mMoveVec.LengthSquared() < 0.25f && Game.GameMan.AutoDefend))
                {
                    FindDefensivePosition(false);
                    SetMoveVecFromTargetPos();
                    OverriddenTarget = true;
                }
            }

            if (((Actions & (int)ActionBits.eSaveShot) > 0))
            {
                mOurTeam.mSaveControllerIndex = mPlayerControlled;
                foreach (Player P in mOurTeam.mPlayers)
                {
                    if (P.mRole == Formation.ePlayerRoles.GoalKeeper &&
                        P.mSaveTimer < -0.9f)
                    {
                        P.mSaveTimer = 1.5f;
                    }
                    break;
                }
            }

            if (IHaveTheBall())
            {
                if ((Actions & (int)ActionBits.eSwimMove) > 0 && mSwimMoveTimer < -3.0f)
                {
                    mSwimMoveTimer = 0.8f;
                    mAnimationPlayer.StopOverlay();
                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eSwimDodge], false, false);
                    Vector3 GoalDir = mOurTeam.mOpposition.mOurGoal - GetPos();
                    Vector3 Side = Vector3.Cross(mLocation.Up, GoalDir);
                    if (Side.Z < 0.0f)
                    {
                        SpecMoveDir.X = mLocation.Up.X - mLocation.Up.Y;
                        SpecMoveDir.Y = mLocation.Up.X + mLocation.Up.Y;
                    }
                    else
                    {
                        SpecMoveDir.X = mLocation.Up.X + mLocation.Up.Y;
                        SpecMoveDir.Y = mLocation.Up.Y - mLocation.Up.X;
                    }
                    GameManager.SafeNormalize(ref SpecMoveDir);
                }
                if ((Actions & (int)ActionBits.eStutterStep) > 0 && mStutterStepTimer < -3.0f)
                {
                    Vector3 GoalDir = mOurTeam.mOpposition.mOurGoal - GetPos();
                    Vector3 Side = Vector3.Cross(mLocation.Up, GoalDir);
                    if (Side.Z > 0.0f)
                    {
                        SpecMoveDir.X = mLocation.Up.X - mLocation.Up.Y;
                        SpecMoveDir.Y = mLocation.Up.X + mLocation.Up.Y;
                    }
                    else
                    {
                        SpecMoveDir.X = mLocation.Up.X + mLocation.Up.Y;
                        SpecMoveDir.Y = mLocation.Up.Y - mLocation.Up.X;
                    }
                    GameManager.SafeNormalize(ref SpecMoveDir);
                    mStutterStepTimer = MaxStutterTimer;
                    mStutterVel = mPlayerVel;
                }
                if ((Actions & (int)ActionBits.eSpinMove) > 0 && mSpinMoveTimer < -3.0f)
                {
                    // spin away from the nearest opponent
                    Vector3 Dir = mOurTeam.mOpposition.NearestPlayer.GetPos() - GetPos();
                    GameManager.SafeNormalize(ref Dir);
                    float LDot = Vector3.Dot(Dir, GetLocation().Left);
                    if (LDot > 0)
                        mSpinMoveDir = 1;
                    else
                        mSpinMoveDir = -1;
                    mSpinMoveTimer = MaxSpinMoveTimer;
                }
                if ((Actions & (int)ActionBits.ePick) > 0 &&
                    Game.GameMan.GameState == GameManager.eGameState.InPlay)
                {
                    // nearest team mate ahead sets a pick
                    float BestDist = float.MaxValue;
                    Player PickPlayer = null;
                    foreach (Player P in mOurTeam.mPlayers)
                    {
                        if (P != this && P.mRole != Formation.ePlayerRoles.GoalKeeper)
                        {
                            Vector3 ToMate = P.GetPos() - GetPos();
                            float MateDist = ToMate.Length();
                            GameManager.SafeNormalize(ref ToMate);
                            float Dot = Vector3.Dot(ToMate, mLocation.Up);
                            if (Dot > 0.1f && MateDist < BestDist)
                            {
                                PickPlayer = P;
                                BestDist = MateDist;
                            }
                        }
                    }
                    if (PickPlayer != null)
                    {
                        PickPlayer.mBeingAPickTimer = 5.0f;
                        PickPlayer.OrigPickDirection = GetPos() - PickPlayer.GetPos();
                        GameManager.SafeNormalize(ref PickPlayer.OrigPickDirection);
                    }
                }
                if ((Actions & (int)ActionBits.eCutToCrease) > 0 &&
                    Game.GameMan.GameState == GameManager.eGameState.InPlay)
                {
                    // nearest team mate ahead cuts to the crease
                    float BestDist = float.MaxValue;
                    Player CutPlayer = null;
                    foreach (Player P in mOurTeam.mPlayers)
                    {
                        if (P != this && P.mRole != Formation.ePlayerRoles.GoalKeeper)
                        {
                            Vector3 ToMate = P.GetPos() - GetPos();
                            float MateDist = ToMate.Length();
                            GameManager.SafeNormalize(ref ToMate);
                            float Dot = Vector3.Dot(ToMate, mLocation.Up);
                            if (Dot > 0.1f && MateDist < BestDist)
                            {
                                CutPlayer = P;
                                BestDist = MateDist;
                            }
                        }
                    }
                    if (CutPlayer != null)
                    {
                        CutPlayer.mCuttingToCrease = true;
                    }
                }
            }

            if (mState == PlayerState.eSubComingOn || mState == PlayerState.eSubGoingOff)
            {
                if (IHaveTheBall() == false)
                {
                    UpdateSub();
                    SetMoveVecFromTargetPos();
                }
            }

            if (mSinBinTimer > 0.0f)
            {
                // player has to get off
                UpdateSinner();
                SetMoveVecFromTargetPos();
            }

            if (Game.GameMan.GameType == GameManager.eGameTypes.DodgeFromX &&
                Game.GameMan.GameState != GameManager.eGameState.InPlay)
            {
                ModifyTargetPosToAvoidCrease();
                SetMoveVecFromTargetPos();
            }

            UpdateDeckedState();
            LocationCopy = mLocation.Translation;

            // Sort it out if player's decked or facing off, he doesn't try to turn himself as 
            // his velocity is stipped out
            if (mState != PlayerState.eDecked && FreezeTime <= 0.0f)
            {
                if (AnimOverridesMovement())
                {
                    SetMoveVecFromAnim();
                }
                else
                {
                    Vector3 MoveVec3 = new Vector3(mMoveVec, 0);
                    if (mSpinMoveTimer > 0.0f)
                    {
                        float Angle = MathHelper.TwoPi * (float)mSpinMoveTimer * 
                            (float)mSpinMoveDir /
                            (MaxSpinMoveTimer);

                        Matrix B = Matrix.CreateRotationZ(Angle);

                        MoveVec3 = Vector3.Transform(MoveVec3, B);
                        TurnToFace(MoveVec3, 1.0f);
                    }
                    else if (OverriddenTarget)
                    {
                        Vector3 IntersectDiff = mIntersectPos - GetPos();
                        if (IntersectDiff.LengthSquared() > 0.1f)
                        {
                            GameManager.SafeNormalize(ref IntersectDiff);
                            TurnToFace(IntersectDiff, 0.1f);
                        }
                    }
                    else if (IHaveTheBall() &&
                        (mAnimationPlayer.CurrentOverlay != null && mAnimationPlayer.Overlay.EventOccured || mAnimationPlayer.current.EventOccured))
                    {
                        if (PlayingAShootingAnim())
                        {
                            Vector3 Diff4 = GetShotDir();
                            Diff4.Z = 0.0f;
                            GameManager.SafeNormalize(ref Diff4);
                            TurnToFace(Diff4, 0.1f);
                        }
                        else if (mAnimationPlayer.CurrentOverlay == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
                        {
                            Vector3 Diff4 = new Vector3(mThrowVec.X, mThrowVec.Y, 0);
                            GameManager.SafeNormalize(ref Diff4);
                            TurnToFace(Diff4, 0.1f);
                        }
                    }
                    else if (mMoveVec.LengthSquared() > 0.01f)
                        TurnToFace(MoveVec3, 0.1f);
                }
            }

            mLocation.M41 = mPhysBody.DerivedPosition.X;
            mLocation.M42 = mPhysBody.DerivedPosition.Y;

            CheckForCatchBall();
            if (IHaveTheBall())
            {
                if ((Actions & (int)ActionBits.eChargePass) > 0)
                {
                    LineUpPass();
                    if (mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass])
                        mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.ePass], CurrentlyMirrored());
                }
                else if ((Actions & (int)ActionBits.eMakePass) > 0)
                {
                    mAnimationPlayer.Overlay.ProceedPastHold = true;
                }
                else if (mKickVec.LengthSquared() > 0.2f)
                {
                    if (PushingToSide())
                    {
                        SetOverlayAccordingToStickPos();
                    }
                    else
                    {
                        if (KickStickPushedTowardsGoal())
                        {
                            mOurTeam.ShotTargetPos = mOpposition.mOurGoal;
                            if (Game.GameMan.GameType == GameManager.eGameTypes.ShootingTraining)
                            {
                                if (KickStickPushedTowardsOurGoal())
                                    mOurTeam.ShotTargetPos = mOurTeam.mOurGoal;
                            }
                            if (PlayingAShootingAnim() == false)
                            {
                                bool PlayOverlaid = false;
                                int ShotAnim = GetShootAnim(ref PlayOverlaid);
                                if (PlayOverlaid)
                                {
                                    mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[ShotAnim], CurrentlyMirrored());
                                    mAnimationPlayer.Overlay.ProceedPastHold = true;
                                }
                                else
                                {
                                    if (mAnimationPlayer.CurrentOverlay != null)
                                        mAnimationPlayer.StopOverlay();
                                    mAnimationPlayer.StartClip(Game.PlayerRend.Anims[ShotAnim], false, false);
                                }
                            }
                        }
                        else
                        {
                            SetOverlayAccordingToStickPos();
                        }
                    }
                }
                else
                {
                    SetOverlayAccordingToStickPos();
                }
                
                // make sure to revert to idlepass if ball's been shot
                if (mAnimationPlayer.CurrentOverlay != null &&
                    ((int)mAnimationPlayer.CurrentOverlay.Flags & 16) > 0 &&
                    mAnimationPlayer.Overlay.BlendOutTimer < 0.0f)
                {
                    mAnimationPlayer.StartOverlay(Game.PlayerRend.Anims[GetAnimForSpeed()], MirrorOverlay());
                }
            }
            else
            {
                SetOverlayAccordingToStickPos();
            }

            if (FreezeTime > 0.0f)
            {
                FreezeTime -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                mMoveVec.X = 0;
                mMoveVec.Y = 0;
            }

            SetAnimFromVel();
        }
        public void Render()
        {
            Game.PlayerRend.Render(this);
        }
        #endregion
    }
}
