/*
 * Runs one lacrosse match and the two menu display bodies around it. Two loader threads fill the
 * content, team lists and permutation tables, and Update on the main thread calls PostLoadInit
 * once LoadingCompleted turns true. From then on, each frame reads the pads and steps a soft-body
 * physics world three times; per-material collision callbacks turn body and stick contacts into
 * pushes, trips and dropped balls. It then advances the officials, teams and ball, and checks
 * goals, posts, nets, walls and lines. GameState, GameStateChangeTimer, mSetPiece and
 * mSetPiecePosn are the shared rule state: a check that stops play sets a pending set piece and a
 * delay, and TimedGameStateChange applies it when the timer runs out. ReSet must run before play
 * (StartNewGame calls it) because it rebuilds the static bodies, clocks and scores; EndQuarter,
 * SwapEnds and the fade drive quarter breaks, and in a network game only the server runs these
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using JelloPhysics;
using SkinnedModel;

namespace Lacrosse {
   /// <summary>
   /// Holds every piece of match state; many methods here read their own fields through
   /// Game.GameMan instead of this, and both forms are used side by side.
   /// </summary>
   public class GameManager {

      /// <summary>
      /// Written last by LoadThreadUpdate on its own thread and polled by Update on the main
      /// thread. Being volatile, the write is not moved ahead of the loads before it, so a true
      /// value means those loads have returned.
      /// </summary>
      public volatile bool LoadingCompleted = false;
      /// <summary>
      /// Written last by SecondLoadThreadUpdate, after the permutation tables, OSD, ball, pitch
      /// extras and animations have loaded.
      /// </summary>
      public volatile bool SecondLoadingCompleted = false;
      public bool SecondLoadingStarted = false;
      /// <summary>
      /// Cleared by ReSet and set by EndQuarter whenever it plays an EndQ commentary cue.
      /// </summary>
      public bool EndGameCommentaryPlayed = false;
      public Settings.Difficulty DifficultyLevel;
      /// <summary>
      /// Most recent whistle; each new whistle replaces the reference, so only the latest cue is
      /// reachable from here.
      /// </summary>
      public Cue WhistleCue;
      /// <summary>
      /// Most recent commentary cue. CanIPlayCommentary and UpdateCommentary read whether it is
      /// still playing, so lines do not overlap.
      /// </summary>
      public Cue CommentaryCue;
      private Cue PostCue;
      private Cue NetCue;
      /// <summary>
      /// Cleared each time a celebration ends in TimedGameStateChange.
      /// </summary>
      public bool PlayedFaceOffCommentary = false;

      /// <summary>
      /// Looked up by name from the audio engine in SetAudioLevels, which also sets their volumes.
      /// </summary>
      AudioCategory MusicCategory;
      AudioCategory CommentaryCategory;
      AudioCategory DefaultCategory;

      /// <summary>
      /// Per-slot record. It holds current and previous input, two rumble strengths that Update
      /// sends and decays each frame, and the side (-1 until assigned; FinalScoreStats reads 0 as
      /// home and 1 as away). It also keeps this game's stats (ContStats) next to the lifetime
      /// record (LifeStats) that LoadStats and SaveStats move to and from storage.
      /// </summary>
      public class ControllerInfo {
         public Input PadState
            = new Input();
         public Input LastPadState
            = new Input();
         /// <summary>
         /// In GamePad.SetVibration RumbleLo drives the left motor and RumbleValue the right.
         /// Update caps both at 1 when sending, and decays RumbleValue by 2 and RumbleLo by 4 per
         /// second.
         /// </summary>
         public float RumbleValue;
         public float RumbleLo;
         public int Team
            = -1;
         public string PlayerTag;
         public string SignedInName;
         public Team.Stats ContStats
            = new Team.Stats();
         public Team.Stats LifeStats
            = new Team.Stats();
         public Texture2D GamerPicTex;
      }

      /// <summary>
      /// One goal as AddScorer appends it to a team's Scorers list. Assister is null when there was
      /// none, when it was the scorer, or when it played for the other side.
      /// </summary>
      public class GoalInfo {
         public Player Scorer;
         public Player Assister;
         public int NumGoals;
      }

      /// <summary>
      /// Nine slots, indexed by pad index in local play or by session gamer index in a network
      /// game, as GetNameForPadIndexNull reads them. Init creates every slot before anything else
      /// touches them.
      /// </summary>
      public ControllerInfo[] Controllers
         = new ControllerInfo[9];
      /// <summary>
      /// Outdoor pro rules: a 60 s shot clock and an extra point for shots from beyond 15 units, as
      /// GoalScored applies them.
      /// </summary>
      public bool ProGame;
      public bool GameActive;
      public bool ReplayActive = false;
      public bool NetworkGame = false;
      /// <summary>
      /// While true, Update skips the whole simulation block; ReSet clears it.
      /// </summary>
      public bool NetworkErrorDelay = false;
      public Network GameNet = new Network();

      /// <summary>
      /// Match phases. DelayBeforeSetPiece is a timed pause that TimedGameStateChange turns into
      /// mSetPiece. The two celebrations time out into a new face-off or into EndQuarter.
      /// </summary>
      public enum eGameState {
         InPlay,
         DelayBeforeSetPiece,
         HomeThrow,
         AwayThrow,
         FaceOff,
         HomeCelebration,
         AwayCelebration,
         HalfTime,
         FullTime,
         SetPiece,
         StartOfGame,
      };
      public eGameState GameState
         = eGameState.FaceOff;
      /// <summary>
      /// Set piece to enter when DelayBeforeSetPiece times out; chosen by the line-out, shot-clock
      /// and shot-out rules.
      /// </summary>
      public eGameState mSetPiece
         = eGameState.FaceOff;

      /// <summary>
      /// Seconds left to shoot. Update counts it down only in indoor or pro games, and
      /// ReSetShotClock refills it with 30 indoors and 60 otherwise.
      /// </summary>
      public double ShotClock;
      /// <summary>
      /// Plays each side gets in DodgeFromX. ReSet copies it into both counters, and SetUpDodgePlay
      /// decrements them as plays end.
      /// </summary>
      private int NumPlaysInGame = 5;
      private int NumHomePlays = 0;
      private int NumAwayPlays = 0;

      /// <summary>
      /// Countdown in seconds for the passing and ten-shot games; ReSet sets it to 60, and
      /// UpdatePassClock can add to it.
      /// </summary>
      public double TimeRemaining;

      public int NumPassGamePassesMade = 0;

      /// <summary>
      /// Physics world holding players, sticks and the static pitch bodies; ReSet and EndGame
      /// remove all of its bodies.
      /// </summary>
      public JelloPhysics.World mWorld;
      /// <summary>
      /// Static bodies rebuilt by every ReSet: index 0 sits at GoalPositions[0] and index 1 at the
      /// other goal's Y.
      /// </summary>
      private JelloPhysics.Body[] mCreaseBods
         = new JelloPhysics.Body[2];
      private JelloPhysics.Body[] mGoalBods
         = new JelloPhysics.Body[2];
      private JelloPhysics.Body[] mPitchBods
         = new JelloPhysics.Body[4];
      private JelloPhysics.Body[] mPitchCorners
         = new JelloPhysics.Body[4];
      private JelloPhysics.Body mTwoPointBod;
      public JelloPhysics.ClosedShape mPlayerShape;
      public JelloPhysics.ClosedShape mStickShape;
      public JelloPhysics.ClosedShape mLongShape;
      private JelloPhysics.ClosedShape mTwoPointShape;
      private JelloPhysics.ClosedShape mCreaseShape;
      private JelloPhysics.ClosedShape mGoalShape;
      private JelloPhysics.ClosedShape mPitchShape;
      private JelloPhysics.ClosedShape mIndoorPitchCorner;
      private float PlayerShapeRadius
         = 0.65f;

      /// <summary>
      /// Material ids from mWorld.addMaterial, allocated once in Init. Each side has its own
      /// crease, goalkeeper, body and stick material, so collision rules can differ by side.
      /// </summary>
      private int HomeCreasePhysMaterial;
      private int AwayCreasePhysMaterial;
      private int GoalObjMaterial;
      public int HomeGKPhysMaterial;
      public int AwayGKPhysMaterial;
      public int HomeTeamBodyMaterial;
      public int AwayTeamBodyMaterial;
      public int HomeTeamStickMaterial;
      public int AwayTeamStickMaterial;
      /// <summary>
      /// Base force for every PushAway, which callers scale. Example: the 0.3 push after a failed
      /// trip, with an upgrade factor of 1, adds 600 along the push direction.
      /// </summary>
      private const float SwimPushForce = 2000.0f;
      /// <summary>
      /// Physics substeps per frame; Update divides the frame time by this and caps each step at
      /// 0.01 s.
      /// </summary>
      public const int NumPhysicsUpdatesPerFrame = 3;

      public int HomeTeamKit = 0;
      public int AwayTeamKit = 1;

      public int mHalfTimeRunOffTime = 10000;

      public TacticsManager TacticsMan = new TacticsManager();

      /// <summary>
      /// IsTrainingMatch counts the last five as training, which turns off commentary. Update also
      /// keeps the game clock still for all of them except OneOnOneTraining.
      /// </summary>
      public enum eGameTypes {
         Friendly,
         QuickCupGame,
         LeagueGame,
         PassingGame,
         ShootingTraining,
         OneOnOneTraining,
         DodgeFromX,
         TenShotGame,
      }
      public eGameTypes GameType;

      /// <summary>
      /// The side a controller plays for, as ControllerInfo.Team holds it; -1 is no side.
      /// </summary>
      public enum eTeam {
         TEAM_HOME,
         TEAM_AWAY,
      }

      /// <summary>
      /// Shared random source for drop chances, trips, commentary rolls, face-off press counts,
      /// pass targets and the starting team picks.
      /// </summary>
      public Random SetPieceRand
         = new Random();
      /// <summary>
      /// Normalizes in place. A zero-length input normalizes to NaN in every component, and that is
      /// replaced by the unit Y vector, so callers always get a usable direction. Testing X alone
      /// is enough because a NaN length spreads to all components.
      /// </summary>
      public static void SafeNormalize(ref Vector3 v) {
         v.Normalize();
         if (float.IsNaN(v.X)) {
            v.X = 0.0f;
            v.Y = 1.0f;
            v.Z = 0.0f;
         }
      }
      /// <summary>
      /// Same fallback in 2D: a zero vector becomes (0, 1).
      /// </summary>
      public static void SafeNormalize(ref Vector2 v) {
         v.Normalize();
         if (float.IsNaN(v.X)) {
            v.X = 0.0f;
            v.Y = 1.0f;
         }
      }
      /// <summary>
      /// Same fallback in 4D: a zero vector becomes (0, 1, 0, 0).
      /// </summary>
      public static void SafeNormalize(ref Vector4 v) {
         v.Normalize();
         if (float.IsNaN(v.X)) {
            v.X = 0.0f;
            v.Y = 1.0f;
            v.Z = 0.0f;
            v.W = 0.0f;
         }
      }

      public bool QuitRequested = false;
      public Team HomeTeam = new Team();
      public Team AwayTeam = new Team();
      public Officials mOfficials = new Officials();
      private Vector3 DefaultFreeKickVel
         = new Vector3(0, 35, 10);

      /// <summary>
      /// Where the ball is placed for the next face-off or throw. The FaceOff and default branches
      /// of Update, and TimedGameStateChange, copy it into the ball each time they run.
      /// </summary>
      public Vector3 mSetPiecePosn
         = new Vector3(0, 0, 0);

      public Ball MatchBall
         = new Ball();

      public bool PostLoadInited = false;

      public Equipment mEquipment = new Equipment();
      /// <summary>
      /// Number of kit slots per team whose textures LoadAndCreateOfficialDivision loads.
      /// </summary>
      public int NumKitsPerTeam
         = 2;
      /// <summary>
      /// Random factor in [0.75, 1.25), drawn by SetNumFaceOffPressesRequired for each face-off
      /// outside the passing and shooting drills.
      /// </summary>
      public float AITimeRandFac
         = 1.0f;
      /// <summary>
      /// Button presses a face-off needs; SetNumFaceOffPressesRequired draws it again before each
      /// face-off.
      /// </summary>
      public int NumFaceOffPressesReq
         = 5;

      /// <summary>
      /// Keeps the two team definitions in LastHomeTeamDef and LastAwayTeamDef, removes every
      /// physics body and turns off the player and pitch renderers. With GameActive false, the
      /// simulation block in Update and both render passes skip the match.
      /// </summary>
      public void EndGame() {
         LastHomeTeamDef = HomeTeam.TeamDefinition;
         LastAwayTeamDef = AwayTeam.TeamDefinition;
         mWorld.removeAllBodies();
         Game.PlayerRend.mActive = false;
         Game.PitchRend.mActive = false;
         GameActive = false;
      }
      /// <summary>
      /// Face-off presses are drawn before ReSet; then the renderers and GameActive are turned on.
      /// SetCameraOffsets runs again here even though ReSet already called it once.
      /// </summary>
      public void StartNewGame() {
         mCrowd.StartOfGame();
         HomeTeam.TeamDefinition.SanityCheck();
         AwayTeam.TeamDefinition.SanityCheck();
         Game.PitchRend.InitializeStandDefinitions();
         SetNumFaceOffPressesRequired();
         ReSet();
         Game.PlayerRend.mActive = true;
         Game.PitchRend.mActive = true;
         GameActive = true;
         Game.GameCamera.SetCameraOffsets();
      }

      public Crowd mCrowd = new Crowd();

      /// <summary>
      /// Both follow difficulty: SetDifficultyVars sets them true on Easy and false otherwise.
      /// </summary>
      public bool AutoDefend = true;
      public bool Highlight = true;

      /// <summary>
      /// Indoors players may always leave their boxes; outdoors only once the ball has been picked
      /// up after the face-off (PostFaceOffPickUp).
      /// </summary>
      public bool CanLeaveBoxes() {
         if (Game.GameMan.IndoorGame) {
            return true;
         }
         return PostFaceOffPickUp;
      }

      /// <summary>
      /// Quarters finished so far. A value of 4 with the scores level means sudden-death extra time
      /// (see EndQuarter).
      /// </summary>
      public int QuartersPlayed;
      /// <summary>
      /// Copy of QuartersPlayed taken at the darkest point of the end-swap fade, so CameraFlipped
      /// only changes its answer while the screen is dark.
      /// </summary>
      public int QuartersPlayedForCamera = 0;
      /// <summary>
      /// Milliseconds until TimedGameStateChange. Update counts it down and fires the change once
      /// when it reaches zero.
      /// </summary>
      public int GameStateChangeTimer;
      public bool PostFaceOffPickUp;

      /// <summary>
      /// Returns true when the view should come from the other end. Trace with humans only at home
      /// (TheyHaveThePlayers true): quarters 0 and 2 give false, 1 and 3 give true. Humans only
      /// away give the opposite. Extra time and later use the quarter-0 answer. With humans on both
      /// sides, or with CameraSwapAtEndOfQuarter off, the view never flips.
      /// </summary>
      public bool CameraFlipped() {

         if (Game.GameSettings.CameraSwapAtEndOfQuarter) {

            bool TheyHaveThePlayers = true;
            // In a network game only the players local to this machine decide which side has the
            // humans.
            if (Game.GameMan.NetworkGame) {
               int NumHome = Game.GameMan.GameNet.NumLocalHomePlayers();
               int NumAway = Game.GameMan.GameNet.NumLocalAwayPlayers();

               if (NumHome > 0 && NumAway > 0) {
                  //Two player game
                  return false;
               }

               if (NumHome == 0) {
                  TheyHaveThePlayers = false;
               }
            } else {
               if (Game.GameMan.HomeTeam.NumHumanPlayers > 0 &&
                  Game.GameMan.AwayTeam.NumHumanPlayers > 0) {
                  //Two player game
                  return false;
               }

               if (Game.GameMan.HomeTeam.NumHumanPlayers == 0) {
                  TheyHaveThePlayers = false;
               }
            }

            switch (QuartersPlayedForCamera) {
               case 0:
               default:
                  if (!TheyHaveThePlayers) {
                     return true;
                  }
                  return false;
               case 1:
                  if (TheyHaveThePlayers) {
                     return true;
                  }
                  return false;
               case 2:
                  if (!TheyHaveThePlayers) {
                     return true;
                  }
                  return false;
               case 3:
                  if (TheyHaveThePlayers) {
                     return true;
                  }
                  return false;
            }
         }

         return false;
      }

      /// <summary>
      /// Indoor rules: rink walls and rounded corners instead of line-outs, 1.22 goals instead of
      /// 1.83, and a 30 s shot clock.
      /// </summary>
      public bool IndoorGame
         = true;
      /// <summary>
      /// In DodgeFromX, the side attacking in the current play; ReSet starts it at home.
      /// </summary>
      public bool HomeTeamPossesion
         = true;

      /// <summary>
      /// Draws one menu frame and presents it directly. The menu goes into MenuRenderTarget2 with
      /// its own depth buffer, is copied to the back buffer, and is presented. The audio engine is
      /// updated here too. While the Guide overlay is visible it only clears to white and skips
      /// Present.
      /// </summary>
      public void RenderSmallLoop() {

         if (Guide.IsVisible) {
            Game.graphics.GraphicsDevice.Clear( Microsoft.Xna.Framework.Graphics.Color.White );
            return;
         }

         Game.graphics.GraphicsDevice.SetRenderTarget( 0, Game.MenuMan.MenuRenderTarget2 );
         Game.graphics.GraphicsDevice.DepthStencilBuffer = Game.MenuMan.MenuZBuffer;
         Game.audioEngine.Update();
         Game.MenuMan.RenderIntro( Game.CurrentGameTime );
         Game.MenuMan.Render( Game.CurrentGameTime );
         Game.graphics.GraphicsDevice.SetRenderTarget( 0, (RenderTarget2D)null );
         Game.MenuMan.RenderToFrameBuffer();
         Game.graphics.GraphicsDevice.Present();
      }

      public TeamDef LastHomeTeamDef;
      public TeamDef LastAwayTeamDef;

      /// <summary>
      /// Quarter length in seconds; the game clock in ms is compared with it times 1000. ReSet
      /// copies it from the settings only on the server or in local play, so a client keeps the
      /// value it already holds.
      /// </summary>
      public float mQuarterLength;

      /// <summary>
      /// Copies player state into each player's PI render record, with the bench flag marking
      /// substitutes. During a replay nothing is copied; outside a match only the two menu bodies
      /// are copied, when they exist.
      /// </summary>
      public void UpdatePlayersRenderStructs() {
         if (Game.GameMan.GameActive) {

            if (!Game.GameMan.ReplayActive) {
               foreach (Player i in HomeTeam.mPlayers) {
                  i.PI.PopulateFromPlayer(i, false);
               }
               foreach (Player i in HomeTeam.mBench) {
                  i.PI.PopulateFromPlayer(i, true);
               }
               foreach (Player i in AwayTeam.mPlayers) {
                  i.PI.PopulateFromPlayer(i, false);
               }
               foreach (Player i in AwayTeam.mBench) {
                  i.PI.PopulateFromPlayer(i, true); 
               }
            }
         } else {
            if (Game.MenuMan.FEHomeBody != null) {
               Game.MenuMan.FEHomeBody.PI.PopulateFromPlayer(Game.MenuMan.FEHomeBody, false);
            }
            if (Game.MenuMan.FEAwayBody != null) {
               Game.MenuMan.FEAwayBody.PI.PopulateFromPlayer(Game.MenuMan.FEAwayBody, false);
            }
         }
      }

      public Thread SecondLoadingThread;

      public Thread LoadingThread;

      /// <summary>
      /// Second loading pass: permutation tables, OSD, ball, pitch extras and animations, ending
      /// with SecondLoadingCompleted.
      /// </summary>
      public void SecondLoadThreadUpdate() {
         // Pins this loader to hardware thread 5.
         Thread Th = Thread.CurrentThread;
         Th.SetProcessorAffinity( new int[] { 5 } );

         InitPermutationTables();
         Game.MenuMan.LoadStatusString = "OSD";
         Game.OSDRend.LoadGraphicsContent( Game.LoadThreadContent );
         
         Game.MenuMan.LoadStatusString = "Ball";
         MatchBall.LoadGraphicsContent( true, Game.LoadThreadContent );
         // Pitch extras and animations load through Game.content, while the OSD and ball use the
         // loader's own LoadThreadContent.
         Game.PitchRend.LoadExtraGraphicsContent( true, Game.content );
         Game.PlayerRend.LoadAnims( Game.content );
         // Set last, so any reader that sees true finds every step above done.
         SecondLoadingCompleted = true;
      }

      /// <summary>
      /// First loading pass: menu, player and pitch graphics, tactics, the official division, logos
      /// and, when a save device exists, the user divisions. The official division must load before
      /// LoadUserDivisions, because its RemoveUserTeams keeps only the first NumOfficialDivisions
      /// names.
      /// </summary>
      public void LoadThreadUpdate() {
         Thread Th = Thread.CurrentThread;
         Th.SetProcessorAffinity( new int[] { 5 } );

         Game.MenuMan.LoadExtraGraphicsContent(true, Game.LoadThreadContent);
         Game.MenuMan.LoadStatusString = "Play Rend";
         Game.PlayerRend.LoadAnimContent( true, Game.LoadThreadContent );
         Game.MenuMan.LoadStatusString = "Play GFX";
         Game.PlayerRend.LoadGraphicsContent( true, Game.LoadThreadContent );
         Game.MenuMan.LoadStatusString = "Pitch";
         Game.PitchRend.LoadGraphicsContent( true, Game.LoadThreadContent );
         Game.MenuMan.LoadStatusString = "Finished";

         TacticsMan.Init();

         LoadAndCreateOfficialDivision( "NLL" );
         LoadLogoTexs();
         if (Game.SaveDevice != null) {
            LoadUserDivisions();
         }

         // Update waits for this flag before PostLoadInit picks teams from TeamDefinitions, so it
         // must follow every list load above.
         LoadingCompleted = true;
         Game.MenuMan.LoadStatusString = "Ending";
      
      }

      /// <summary>
      /// Filter for a stick touching an opposing player's body or goalkeeper. Whichever of A and B
      /// carries a stick material is taken as the stick: its owner pushes the other player away,
      /// and if the other player holds the ball GetDropChance decides whether it is knocked loose.
      /// It records hits on both players and returns false for every contact.
      /// </summary>
      private bool BodyStickCollisionFilter(JelloPhysics.Body A, int Apm, JelloPhysics.Body B, int Bpm1, int Bpm2, Vector2 hitPt, float normSpeed) {

         Player p = (Player)A.ObjectTag;
         Player p2 = (Player)B.ObjectTag;

         // Frozen players neither push, record hits nor lose the ball.
         if (p.FreezeTime > 0.0f || p2.FreezeTime > 0.0f) {
            return false;
         }

         p.RecordHit( ref hitPt );
         p2.RecordHit( ref hitPt );

         //This function stops two players sticks from colliding with each other
         if ((A.Material == this.HomeTeamStickMaterial) || (A.Material == this.AwayTeamStickMaterial)) {
            // The push grows with how far the stick moved since its last contact. Example: a kick
            // vector change of length 1 gives 0.01 + 1 = 1.01, and after the 0.6 below that is
            // 0.606 before the shoulder-pad factor.
            float PushVal = 0.01f + (p.mKickVec - p.mSmoothedKickVec).LengthSquared();
            PushAway( p, p2, PushVal * 0.6f );
            // Syncing the smoothed vector means a stick resting against a body keeps pushing at
            // only the 0.01 base until it moves again.
            p.mSmoothedKickVec = p.mKickVec;
            if (p2.IHaveTheBall()) {

               double chanceOfDrop = GetDropChance( p2, p );

               // One roll per contact callback, and contacts can be reported in each of the three
               // physics substeps of a frame.
               if (SetPieceRand.NextDouble() < chanceOfDrop) {
                  MatchBall.mHeldBy.DropBall();
                  DoTurnoverStats( p2, p );
                  if (CanIPlayCommentary( 0.3f )) {
                     CommentaryCue = Game.CommentarySoundBank.GetCue( "PutBallOnGround" );
                     CommentaryCue.Play();
                  }
               }
            }
         } else {

            // Here B carries the stick, so the roles of p and p2 are swapped.
            float PushVal2 = 0.01f + (p2.mKickVec - p2.mSmoothedKickVec).LengthSquared();
            PushAway( p2, p, PushVal2 * 0.6f );
            p2.mSmoothedKickVec = p2.mKickVec;
            if (p.IHaveTheBall()) {

               double chanceOfDrop = GetDropChance( p, p2 );

               if (SetPieceRand.NextDouble() < chanceOfDrop) {
                  MatchBall.mHeldBy.DropBall();
                  DoTurnoverStats( p, p2 );
                  if (CanIPlayCommentary( 0.3f )) {
                     CommentaryCue = Game.CommentarySoundBank.GetCue( "PutBallOnGround" );
                     CommentaryCue.Play();
                  }
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Adds a force on ToPush pointing away from From in the XY plane, scaled by From's
      /// shoulder-pad upgrade. Example: ascale 0.3 with a factor of 1.2 adds 2000 × 0.36 = 720
      /// along the unit direction. Players at the same spot push along +Y through the SafeNormalize
      /// fallback.
      /// </summary>
      private void PushAway( Player From, Player ToPush, float ascale ) {

         float scale = ascale;
         scale *= From.UpgradeFactor( Equipment.EquipmentType.eShoulderPads );

         Vector3 ptoP = ToPush.GetPos() - From.GetPos();
         SafeNormalize( ref ptoP );
         ToPush.mAddForce.X += ptoP.X * SwimPushForce * scale;
         ToPush.mAddForce.Y += ptoP.Y * SwimPushForce * scale;
      }

      /// <summary>
      /// Same force along a direction the caller supplies, without an upgrade factor. The direction
      /// is used as given, so a longer vector pushes harder.
      /// </summary>
      private void PushAway( Vector2 DirnToPush, Player ToPush, float scale ) {
         ToPush.mAddForce.X += DirnToPush.X * SwimPushForce * scale;
         ToPush.mAddForce.Y += DirnToPush.Y * SwimPushForce * scale;
      }

      /// <summary>
      /// Filter for contacts between opposing bodies; it always lets them collide and adds extras
      /// when the ball carrier is involved. A defender closer to its own goal than the carrier
      /// shoves the carrier. Bit 6 of a player's Actions gives a 10% chance to trip the carrier, or
      /// else a 0.3 push. An active swim move pushes the other player, and a push animation has a
      /// 30% chance to knock over an opponent who is not swimming, spinning or stutter-stepping.
      /// </summary>
      private bool BodyBodyCollisionFilter(JelloPhysics.Body A, int Apm, JelloPhysics.Body B, int Bpm1, int Bpm2, Vector2 hitPt, float normSpeed) {
         Player p1 = (Player)A.ObjectTag;
         Player p2 = (Player)B.ObjectTag;

         p1.RecordHit( ref hitPt );
         p2.RecordHit( ref hitPt );

         // Team-mates just collide, with no extras.
         if (p1.mHome == p2.mHome) {
            return true;
         }

         // Only contacts that involve the ball carrier go on to the push and trip rules.
         if (p1 != MatchBall.mHeldBy && p2 != MatchBall.mHeldBy) {
            return true;
         }

         if (p1 == MatchBall.mHeldBy) {
            if (p2.CloserToOurGoalThan( p1 )) {
               p2.mPushTimer = 0.5;

               // The push overlay is started only when it is not already running, so repeated
               // contacts do not restart it; the push timer is refreshed every time.
               if (p2.mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[ (int)PlayerRenderer.PlayerAnimations.ePush ]) {
                  p2.mAnimationPlayer.StartOverlay( Game.PlayerRend.Anims[ (int)PlayerRenderer.PlayerAnimations.ePush ], p2.MirrorOverlay() );
               }

               // Push direction runs from the defender's own goal through the defender, bent
               // against the carrier's velocity. Example: goal-to-defender (0, 1) and carrier
               // velocity (5, 0) give (0, 1) − (0.5, 0) = (−0.5, 1), normalized to about (−0.447,
               // 0.894).
               Vector3 tmp = p2.GetPos() - p2.mOurTeam.mOurGoal;
               SafeNormalize( ref tmp );
               tmp -= (0.1f) * p1.mPlayerVel;
               SafeNormalize( ref tmp );
               Vector2 vpush = new Vector2( tmp.X, tmp.Y );

               //If the non-holding player is human-controlled and has a scrolled stick, use that instead, works better
               if (p2.mPlayerControlled != -1) {
                  // A squared length above 0.3 means the stick is pushed about 0.55 or more from
                  // centre.
                  float scrolllengthsq = p2.mKickVec.LengthSquared();
                  if (scrolllengthsq > 0.3f) {
                     vpush.X = p2.mKickVec.X;
                     vpush.Y = p2.mKickVec.Y;
                  }
               }
               PushAway( vpush, p1, 0.1f );
            }
         } else {
            // Mirror of the branch above, with p1 defending and p2 carrying.
            if (p1.CloserToOurGoalThan( p2 )) {
               p1.mPushTimer = 0.5;

               if (p1.mAnimationPlayer.CurrentOverlay != Game.PlayerRend.Anims[ (int)PlayerRenderer.PlayerAnimations.ePush ]) {
                  p1.mAnimationPlayer.StartOverlay( Game.PlayerRend.Anims[ (int)PlayerRenderer.PlayerAnimations.ePush ], p1.MirrorOverlay() );
               }

               Vector3 tmp = p1.GetPos() - p1.mOurTeam.mOurGoal;
               SafeNormalize( ref tmp );
               tmp -= ( 0.1f) * p2.mPlayerVel;
               SafeNormalize( ref tmp );
               Vector2 vpush = new Vector2( tmp.X, tmp.Y );

               //If the non-holding player is human-controlled and has a scrolled stick, use that instead, works better
               if (p1.mPlayerControlled != -1) {
                  float scrolllengthsq = p1.mKickVec.LengthSquared();
                  if (scrolllengthsq > 0.3f) {
                     vpush.X = p1.mKickVec.X;
                     vpush.Y = p1.mKickVec.Y;
                  }
               }
               PushAway( vpush, p2, 0.1f );
            }
         }

         // Bit 6 of Actions on either player can trip the carrier; each direction is checked in
         // turn.
         if ((p1.Actions & (1<<6)) > 0) {
            if (p2.IHaveTheBall()) {
               if (SetPieceRand.NextDouble() < 0.1) {
                  //Trip and drop ball
                  p2.FallOver( p1.GetPos() );
                  DoTurnoverStats( p1, p2 );

                  if (CanIPlayCommentary( 0.3f )) {
                     CommentaryCue = Game.CommentarySoundBank.GetCue( "ForcedTO" );
                     CommentaryCue.Play();
                  }
               } else {
                  PushAway( p1, p2, 0.3f );
               }
            }
         }
         if ((p2.Actions & (1<<6)) > 0) {
            if (p1.IHaveTheBall()) {
               if (SetPieceRand.NextDouble() < 0.1) {
                  //Trip and drop ball
                  p1.FallOver( p2.GetPos() );
                  DoTurnoverStats( p2, p1 );

                  if (CanIPlayCommentary( 0.3f )) {
                     CommentaryCue = Game.CommentarySoundBank.GetCue( "ForcedTO" );
                     CommentaryCue.Play();
                  }
               } else {
                  PushAway( p2, p1, 0.3f );
               }
            }
         }

         // At most one swim push per contact; if both players are swimming, p1's push wins.
         if (p1.mSwimMoveTimer > 0.0) {
            PushAway( p1, p2, 0.3f );
         } else if (p2.mSwimMoveTimer > 0.0) {
            PushAway( p2, p1, 0.3f );
         }

         // Push animations are checked for both players, and each one rolls its own 30%.
         if (p1.PlayingAPushAnim()) {
            if (SetPieceRand.NextDouble() < 0.3) {
               if (p2.mSwimMoveTimer <= 0.0 && p2.mSpinMoveTimer <= 0.0 && p2.mStutterStepTimer <= 0.0) {
                  p2.FallOver( p1.GetPos() );
               }
            }
         }
         if (p2.PlayingAPushAnim()) {
            if (SetPieceRand.NextDouble() < 0.3) {
               if (p1.mSwimMoveTimer <= 0.0 && p1.mSpinMoveTimer <= 0.0 && p1.mStutterStepTimer <= 0.0) {
                  p1.FallOver( p2.GetPos() );
               }
            }
         }

         return true;
      }

      /// <summary>
      /// Credits a forced turnover to whichever of the two players is not MatchBall.mHeldBy at the
      /// moment of the call. The credit goes to that player's team and, if a pad controls the
      /// player, to that controller's ContStats. If neither player is the holder at that moment
      /// nothing is counted.
      /// </summary>
      private void DoTurnoverStats( Player PA, Player PB ) {

         if (PA == MatchBall.mHeldBy) {
            if (PB.mPlayerControlled != -1) {
               Controllers[PB.mPlayerControlled].ContStats.NumForcedTurnovers++;
            }
            PB.mOurTeam.TeamStats.NumForcedTurnovers++;
         } else if (PB == MatchBall.mHeldBy) {
            if (PA.mPlayerControlled != -1) {
               Controllers[PA.mPlayerControlled].ContStats.NumForcedTurnovers++;
            }
            PA.mOurTeam.TeamStats.NumForcedTurnovers++;
         }
      }

      /// <summary>
      /// Per-contact chance that the carrier loses the ball, built by multiplying a 1% base. A spin
      /// or swim move zeroes it. Long sticks on either side, a goalkeeper carrier and bit 6 on
      /// either player each multiply it. The defender's shaft upgrade raises it, the carrier's
      /// arm-pad upgrade divides it, Easy scales human defenders by 1.5 and human carriers by 0.66,
      /// and the result is halved. Example: carrier with bit 6 against a long-stick defender,
      /// factors 1, not Easy: 0.01 × 2 × 2 × 0.5 = 0.02.
      /// </summary>
      private double GetDropChance(Player PA, Player PB) {

         Player PHolder = PA;
         Player PDefender = PB;
         // The arguments may come in either order; the current ball holder decides which one is
         // the carrier.
         if (Game.GameMan.MatchBall.mHeldBy != PA) {
            PHolder = PB;
            PDefender = PA;
         }

         //Chances are multiplied up  
         double chance = 0.01;

         // Zeroed rather than returned early; every later step only multiplies, so the result
         // stays zero.
         if (PHolder.mSpinMoveTimer > 0.0) {
            chance = (0.0);
         }
         if (PHolder.mSwimMoveTimer > 0.0) {
            chance = (0.0);
         }

         if (PHolder.LongStick) {
            chance *= (2.0);
         }
         if (PDefender.LongStick) {
            chance *= (2.0);
         }

         if (PHolder.mRole == Formation.ePlayerRoles.GoalKeeper) {
            chance *= (3.0);
         }
         if ( (PHolder.Actions & (1<<6)) > 0) {
            chance *= (2.0);
         }
         if ((PDefender.Actions & (1<<6)) > 0) {
            chance *= (2.0);
         }

         chance *= PDefender.UpgradeFactor( Equipment.EquipmentType.eShafts );

         chance *= 1f / PHolder.UpgradeFactor( Equipment.EquipmentType.eArmPads );

         if (PDefender.mPlayerControlled != -1 && Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy) {
            chance *= (1.5);
         }
         if (PHolder.mPlayerControlled != -1 && Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy) {
            chance *= (0.66);
         }

         chance *= (0.5);

         return chance;
      }

      /// <summary>
      /// Filter for opposing sticks. Only when one of the two sticks belongs to the ball carrier
      /// does it roll GetDropChance; it records hits and returns false for every contact.
      /// </summary>
      private bool StickStickCollisionFilter(JelloPhysics.Body A, int Apm, JelloPhysics.Body B, int Bpm1, int Bpm2, Vector2 hitPt, float normSpeed) {

         Player p1 = (Player)A.ObjectTag;
         Player p2 = (Player)B.ObjectTag;

         if (p1.FreezeTime > 0.0f || p2.FreezeTime > 0.0f) {
            return false;
         }

         p1.RecordHit( ref hitPt );
         p2.RecordHit( ref hitPt );

         if (MatchBall.mState == Ball.BallStates.BallStateHeld) {
            //Its a chance thing for the ball hitting the stick currently in play (the one that has it)
            //its quite high chance
            JelloPhysics.Body heldbodystick = MatchBall.mHeldBy.mStickPhysBody;

            if ((A == heldbodystick) || (B == heldbodystick)) {

               // GetDropChance finds the carrier itself, so the order of p1 and p2 does not matter
               // here.
               double chanceOfDrop = GetDropChance( p1, p2 );

               if (SetPieceRand.NextDouble() < chanceOfDrop) {
                  MatchBall.mHeldBy.DropBall();
                  DoTurnoverStats( p1, p2 );
                  if (CanIPlayCommentary( 0.3f )) {
                     CommentaryCue = Game.CommentarySoundBank.GetCue( "PutBallOnGround" );
                     CommentaryCue.Play();
                  }
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Writes the finished permutation v[0..size) as row CurrentIndex of table CurrentPerm, at
      /// offset CurrentIndex × size, then moves on to the next row.
      /// </summary>
      private void print(int[] v, int size) {
         //Write out to array
         for (int i = 0; i < size; i++) {
             PermutationTables[CurrentPerm][(CurrentIndex * size + i)] = v[i];
         }

         CurrentIndex++;
      }

      /// <summary>
      /// Recursive swap permutation. Position start takes each of the values at start..n−1 in turn,
      /// the rest is permuted recursively, and the swap is undone, so v comes back unchanged. For n
      /// = 3 the rows come out as 012, 021, 102, 120, 210, 201: six rows of three values.
      /// </summary>
      private void permute(int[] v, int start, int n) {


         int i, tmp;

         if (start == n - 1) {

            print( v, n );

         } else {

            for (i = start; i < n; i++) {
               // try each remaining value in this location
               // try this value at this location
               tmp = v[i];
               v[i] = v[start];
               v[start] = tmp;

               // recursively list the permutations of the remaining values
               permute( v, start + 1, n );

               // restore the original array
               v[start] = v[i];
               v[i] = tmp;
            }
         }

      }

      /// <summary>
      /// Cursor for print: which table and which row are being written. InitPermutationTables
      /// resets both for each table.
      /// </summary>
      int CurrentIndex = 0, CurrentPerm = 0;

      /// <summary>
      /// Fills tables 1 to 6. Table k permutes only the first k entries of arr, so its rows hold
      /// 0..k−1. This relies on permute leaving arr unchanged, because the same array is reused for
      /// every k.
      /// </summary>
      private void InitPermutationTables() {

         int[] arr = { 0, 1, 2, 3, 4, 5 };

         for (int perm = 1; perm < 7; perm++) {
            CurrentPerm = perm;
            CurrentIndex = 0;
            permute( arr, 0, perm );
         }
      }

      /// <summary>
      /// Each volume setting is squared before it is applied: 0.5 plays at 0.25, 0.8 at 0.64, and 1
      /// stays 1.
      /// </summary>
      public void SetAudioLevels() {
         MusicCategory = Game.audioEngine.GetCategory("Music");
         CommentaryCategory = Game.audioEngine.GetCategory( "Commentary" );
         DefaultCategory = Game.audioEngine.GetCategory( "Default" );

         float musicFactor = Game.GameSettings.MusicVolume;
         float commFactor = Game.GameSettings.CommentaryVolume;
         float defaultFactor = Game.GameSettings.DefaultVolume;

         MusicCategory.SetVolume( musicFactor * musicFactor );
         CommentaryCategory.SetVolume( commFactor * commFactor );
         DefaultCategory.SetVolume( defaultFactor * defaultFactor );
      }

      /// <summary>
      /// One-time setup. It creates both loader threads without starting them, sets volumes and
      /// fills all nine controller slots. It then builds the physics world, its materials, the
      /// collision rules between them, and the template shapes later used for bodies.
      /// </summary>
      public void Init() {
         LoadingThread = new Thread( LoadThreadUpdate );
         SecondLoadingThread = new Thread( SecondLoadThreadUpdate );
         SetAudioLevels();
         for (int i = 0; i < Controllers.Length; i++) {
            Controllers[i] = new ControllerInfo();
         }

         mWorld = new JelloPhysics.World();
         mWorld.setWorldLimits(new Vector2(-10, -10), new Vector2(110, 110));
         mWorld.PenetrationThreshold = 1.0f;
         mPlayerShape = new JelloPhysics.ClosedShape();
         mCreaseShape = new JelloPhysics.ClosedShape();
         mTwoPointShape = new JelloPhysics.ClosedShape();
         mGoalShape = new JelloPhysics.ClosedShape();
         mStickShape = new JelloPhysics.ClosedShape();
         mLongShape = new JelloPhysics.ClosedShape();
         mPitchShape = new JelloPhysics.ClosedShape();
         mIndoorPitchCorner = new JelloPhysics.ClosedShape();

         // Nine material ids. Pairs not listed below keep the world's default behaviour.
         HomeCreasePhysMaterial = mWorld.addMaterial();
         AwayCreasePhysMaterial = mWorld.addMaterial();
         GoalObjMaterial = mWorld.addMaterial();
         HomeGKPhysMaterial = mWorld.addMaterial();
         AwayGKPhysMaterial = mWorld.addMaterial();
         HomeTeamBodyMaterial = mWorld.addMaterial();
         AwayTeamBodyMaterial = mWorld.addMaterial();
         HomeTeamStickMaterial = mWorld.addMaterial();
         AwayTeamStickMaterial = mWorld.addMaterial();
         // A crease lets through its own side's goalkeeper and bodies and every stick, so of the
         // player materials only the other side's bodies and goalkeeper are left to collide with
         // it. The goal object ignores sticks and both creases.
         mWorld.setMaterialPairCollide(HomeCreasePhysMaterial, HomeGKPhysMaterial, false);
         mWorld.setMaterialPairCollide(HomeCreasePhysMaterial, HomeTeamStickMaterial, false);
         mWorld.setMaterialPairCollide(HomeCreasePhysMaterial, AwayTeamStickMaterial, false);
         mWorld.setMaterialPairCollide(HomeCreasePhysMaterial, HomeTeamBodyMaterial, false);
         mWorld.setMaterialPairCollide(GoalObjMaterial, HomeTeamStickMaterial, false);
         mWorld.setMaterialPairCollide(GoalObjMaterial, AwayTeamStickMaterial, false);
         mWorld.setMaterialPairCollide(GoalObjMaterial, HomeCreasePhysMaterial, false);
         mWorld.setMaterialPairCollide(GoalObjMaterial, AwayCreasePhysMaterial, false);
         mWorld.setMaterialPairCollide(AwayCreasePhysMaterial, AwayGKPhysMaterial, false);
         mWorld.setMaterialPairCollide(AwayCreasePhysMaterial, HomeTeamStickMaterial, false);
         mWorld.setMaterialPairCollide(AwayCreasePhysMaterial, AwayTeamStickMaterial, false);
         mWorld.setMaterialPairCollide(AwayCreasePhysMaterial, AwayTeamBodyMaterial, false);

         mWorld.setMaterialPairCollide(HomeTeamBodyMaterial, HomeTeamStickMaterial, false); //cannot block self
         mWorld.setMaterialPairCollide(AwayTeamBodyMaterial, AwayTeamStickMaterial, false);

         // Opposing bodies go through BodyBodyCollisionFilter, opposing sticks through
         // StickStickCollisionFilter, and a stick against an opposing body or goalkeeper through
         // BodyStickCollisionFilter.
         mWorld.setMaterialPairFilterCallback(HomeTeamBodyMaterial, AwayTeamBodyMaterial, BodyBodyCollisionFilter);
         mWorld.setMaterialPairCollide(HomeTeamStickMaterial, HomeTeamStickMaterial, false); 
         mWorld.setMaterialPairCollide(AwayTeamStickMaterial, AwayTeamStickMaterial, false);

         mWorld.setMaterialPairFilterCallback(HomeTeamStickMaterial, AwayTeamStickMaterial, StickStickCollisionFilter);

         mWorld.setMaterialPairCollide(HomeGKPhysMaterial, HomeTeamStickMaterial, false); //cannot block self
         mWorld.setMaterialPairCollide(AwayGKPhysMaterial, AwayTeamStickMaterial, false);
         mWorld.setMaterialPairFilterCallback(HomeGKPhysMaterial, AwayTeamStickMaterial, BodyStickCollisionFilter);
         mWorld.setMaterialPairFilterCallback(AwayGKPhysMaterial, HomeTeamStickMaterial, BodyStickCollisionFilter);

         mWorld.setMaterialPairFilterCallback(HomeTeamStickMaterial, AwayTeamBodyMaterial, BodyStickCollisionFilter);
         mWorld.setMaterialPairFilterCallback(AwayTeamStickMaterial, HomeTeamBodyMaterial, BodyStickCollisionFilter);

         // Stick is a 1 × 0.3 rectangle starting at the origin; the long stick below is the same
         // shape 1.8 long.
         mStickShape.begin();
         mStickShape.addVertex(new Vector2(0.0f, 0.3f));
         mStickShape.addVertex(new Vector2(1.0f, 0.3f));
         mStickShape.addVertex(new Vector2(1.0f, 0.0f));
         mStickShape.addVertex(new Vector2(0.0f, 0.0f));
         mStickShape.finish();

         mLongShape.begin();
         mLongShape.addVertex( new Vector2( 0.0f, 0.3f ) );
         mLongShape.addVertex( new Vector2( 1.8f, 0.3f ) );
         mLongShape.addVertex( new Vector2( 1.8f, 0.0f ) );
         mLongShape.addVertex( new Vector2( 0.0f, 0.0f ) );
         mLongShape.finish();

         // Player body is a hexagon of radius 0.65, one vertex every 60 degrees, walking clockwise
         // from +X.
         mPlayerShape.begin();
         float R = PlayerShapeRadius;
         for (int i = 0; i < 360; i += 60) {
            mPlayerShape.addVertex(new Vector2(R * (float)System.Math.Cos(MathHelper.ToRadians( -i ) ),
               R * (float)System.Math.Sin(MathHelper.ToRadians( -i ) )));
         }
         mPlayerShape.finish();

         // Two-point area at the high-Y end: a band 30 wide (X within 15 of the centre) running
         // from the end line down 13.716. It is closed by a radius-15 arc centred at (centre X,
         // end line − 13.716) that bulges toward midfield.
         mTwoPointShape.begin();
         mTwoPointShape.addVertex( new Vector2(
            Game.PitchRend.WorldDims.X * 0.5f + 15.0f,
            Game.PitchRend.WorldDims.Y ) );
         mTwoPointShape.addVertex( new Vector2(
            Game.PitchRend.WorldDims.X * 0.5f + 15.0f,
            Game.PitchRend.WorldDims.Y - 13.716f ) );
         R = 15.0f;
         // Arc runs from 0 to 160 degrees in 20-degree steps; the 0-degree vertex repeats the
         // point added just before it, and a straight edge closes the rest.
         for (int i = 0; i < 180; i += 20) {
            mTwoPointShape.addVertex( new Vector2(
               Game.PitchRend.WorldDims.X*0.5f + R * (float)System.Math.Cos( MathHelper.ToRadians( -i ) ),
               Game.PitchRend.WorldDims.Y - (13.716f + R * (float)System.Math.Sin( MathHelper.ToRadians( i ) ))) );
         }
         mTwoPointShape.addVertex( new Vector2(
            Game.PitchRend.WorldDims.X * 0.5f - 15.0f,
            Game.PitchRend.WorldDims.Y - 13.716f ) );
         mTwoPointShape.addVertex( new Vector2(
            Game.PitchRend.WorldDims.X * 0.5f - 15.0f,
            Game.PitchRend.WorldDims.Y ) );
         mTwoPointShape.finish(false);

         // Crease is a circle of radius 2.25 drawn as an 18-sided polygon.
         mCreaseShape.begin();
         R = 2.25f;
         for (int i = 0; i < 360; i += 20) {
            mCreaseShape.addVertex(new Vector2(R * (float)System.Math.Cos(MathHelper.ToRadians( -i ) ),
               R * (float)System.Math.Sin(MathHelper.ToRadians( -i ) )));
         }
         mCreaseShape.finish();

         // Goal is a triangle with a 1.8-wide front edge on y = 0 and its apex 1 behind; ReSet
         // turns the far goal by π.
         mGoalShape.begin();
         mGoalShape.addVertex(new Vector2(-0.9f, 0.0f));
         mGoalShape.addVertex(new Vector2( 0.9f, 0.0f));
         mGoalShape.addVertex(new Vector2( 0, -1));
         mGoalShape.finish();

         // Unit square from −1 to 1; the scale vector in ReSet gives each wall its half-size.
         mPitchShape.begin();
         mPitchShape.addVertex(new Vector2(-1.0f, -1.0f));
         mPitchShape.addVertex(new Vector2(-1.0f, 1.0f));
         mPitchShape.addVertex(new Vector2( 1.0f, 1.0f));
         mPitchShape.addVertex(new Vector2( 1.0f, -1.0f));
         mPitchShape.finish();

         // Corner filler is the square from −1 to 1 minus a quarter disc of radius 1 centred at
         // (1, 1). The loop adds points (1 − cos a, 1 − sin a) for a from 0 to 75 degrees in
         // 15-degree steps, and with (1, 0) that traces the arc. Scaled by IndoorCornerRadius and
         // placed on a pitch corner, it fills the corner outside the same rounded wall that
         // DoWallCollision uses.
         mIndoorPitchCorner.begin();
         mIndoorPitchCorner.addVertex( new Vector2( -1.0f, -1.0f ) );
         mIndoorPitchCorner.addVertex( new Vector2( -1.0f, 1.0f ) );
         mIndoorPitchCorner.addVertex( new Vector2( 0.0f, 1.0f ) );

         int n = 6;
         float offset = 0.0f;
         for (int i = 0; i < n; i++) {
            mIndoorPitchCorner.addVertex( new Vector2( 1.0f + -(float)Math.Cos( offset ), 1.0f - (float)Math.Sin( offset ) ) );
            offset += ( (float)Math.PI / 2.0f ) / n;
         }

         mIndoorPitchCorner.addVertex( new Vector2( 1.0f, 0.0f ) );
         mIndoorPitchCorner.addVertex( new Vector2( 1.0f, -1.0f ) );

         mIndoorPitchCorner.finish(false);
      }

      /// <summary>
      /// Keeps only the official division names and drops teams from non-reserved leagues. The
      /// index only advances when nothing is removed, so no entry is skipped.
      /// </summary>
      private void RemoveUserTeams() {
         // Assumes the official division names sit at the front of DivisionNames, as
         // LoadThreadUpdate loads them before any user division.
         DivisionNames.RemoveRange( Game.MenuMan.NumOfficialDivisions(), DivisionNames.Count - Game.MenuMan.NumOfficialDivisions() );

         int i = 0;
         while (i < TeamDefinitions.Count) {
            if (!Game.MenuMan.IsReservedLeagueName( TeamDefinitions[i].LeagueName )) {
               TeamDefinitions.Remove( TeamDefinitions[i] );
            } else {
               i++;
            }
         }
      }
      /// <summary>
      /// Loads the conferences and teams made in Edit Teams from TeamDefs in the storage
      /// container, after dropping those of the device chosen before.
      /// </summary>
      public void LoadUserDivisions() {
         RemoveUserTeams();
         StorageContainer container = Game.SaveDevice.OpenContainer( Game.MenuMan.GetContainerName() );
         string root = Path.Combine( container.Path, "TeamDefs" );
         if (Directory.Exists( root )) {
            // Each subfolder of TeamDefs becomes a division named after the folder, and each file
            // inside it a team; files for which TeamDef.Load returns null are skipped.
            foreach (string dir in Directory.GetDirectories( root )) {
               DivisionNames.Add( Path.GetFileName( dir ) );
               foreach (string name in Directory.GetFiles( dir )) {
                  TeamDef T = TeamDef.Load( name );
                  if (T != null) {
                     T.LeagueName = Path.GetFileName( dir );
                     T.LogoTex = T.IconTex = Game.MenuMan.mPadTex;
                     TeamDefinitions.Add( T );
                  }
               }
            }
         }
         container.Dispose();
      }
      public List<TeamDef> TeamDefinitions = new List<TeamDef>();
      public List<string> DivisionNames = new List<string>();

      /// <summary>
      /// Returns the entry with the highest mStarRating. Because the test is &gt;=, a later entry
      /// wins ties. An empty list returns null, and ratings below −1 are never picked.
      /// </summary>
      private sPlayerInfo GetBestFromList( ref List<sPlayerInfo> List ) {
         float Best = -1.0f;
         sPlayerInfo Pl = null;

         foreach (sPlayerInfo s in List) {
            if (s.mStarRating >= Best) {
               Pl = s;
               Best = s.mStarRating;
            }
         }

         return Pl;
      }

      /// <summary>
      /// Emitters at the centre of each end line, placed by PostLoadInit: index 0 at Y = 0 and
      /// index 1 at the high end. Post and net sounds are positioned with them.
      /// </summary>
      public Microsoft.Xna.Framework.Audio.AudioEmitter[] mGoalAudioEmitters
         = new AudioEmitter[2] { new AudioEmitter(), new AudioEmitter() };

      /// <summary>
      /// Loads every team file under TeamDefs/DivName, relative to the working directory, and tags
      /// each team with DivName. Shirt and goalie-shorts textures are loaded for the first
      /// NumKitsPerTeam kits whenever a texture name is given. The division name is added even when
      /// no team loads.
      /// </summary>
      private void LoadAndCreateOfficialDivision( string DivName ) {
         Random rand = new Random();

         string[] files = System.IO.Directory.GetFiles( System.IO.Path.Combine( "TeamDefs", DivName ) );
         DivisionNames.Add( DivName );
         foreach (string name in files) {
            TeamDef T = TeamDef.Load( name );
            if (T != null) {
               for (int i = 0; i < Game.GameMan.NumKitsPerTeam; i++) {
                  if (T.Kits[i].ShirtTextureName != null) {
                     T.Kits[i].ShirtTex = Game.content.Load<Texture2D>( T.Kits[i].ShirtTextureName );
                  }
                  if (T.Kits[i].GoalieShortsTextureName != null) {
                     T.Kits[i].GoalieShortsTex = Game.content.Load<Texture2D>( T.Kits[i].GoalieShortsTextureName );
                  }
               }
               TeamDefinitions.Add( T );

               T.LeagueName = DivName;
            }
         }
      }

      /// <summary>
      /// A logo or icon that fails to load is ignored, and the team keeps whatever texture it
      /// already had.
      /// </summary>
      private void LoadLogoTexs() {
         foreach (TeamDef T in TeamDefinitions) {
            if (!String.IsNullOrEmpty( T.LogoName )) {
               try {
                  T.LogoTex = Game.content.Load<Texture2D>( T.LogoName );
               } catch (Exception) {
               }
            }

            if (!String.IsNullOrEmpty( T.IconName )) {
               try {
                  T.IconTex = Game.content.Load<Texture2D>( T.IconName );
               } catch (Exception) {
               }
            }
         }
      }

      /// <summary>
      /// Runs once from Update after the first loader finishes. It sets up the crowd, two random
      /// teams, officials, ball, goal emitters and the two menu bodies.
      /// </summary>
      public void PostLoadInit() {
         mCrowd.Init();

         int dr = (int)(Game.GameMan.SetPieceRand.NextDouble() * TeamDefinitions.Count);
         HomeTeam.Init( true, TeamDefinitions[dr] );

         int dr2 = (int)(Game.GameMan.SetPieceRand.NextDouble() * TeamDefinitions.Count);
         // If the away pick equals the home pick, the next definition is taken, wrapping to 0.
         // With a single definition both sides end up with it.
         if (dr2 == dr) {
            dr2 = dr + 1;
            if (dr2 >= TeamDefinitions.Count) {
               dr2 = 0;
            }
         }
         AwayTeam.Init( false, TeamDefinitions[dr2] );

         mOfficials.Init();
         MatchBall.Init();

         mGoalAudioEmitters[0].Position = new Vector3( Game.PitchRend.WorldDims.X * 0.5f, 0.0f, 0.0f );
         mGoalAudioEmitters[1].Position = new Vector3( Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y, 0.0f );

         mGoalAudioEmitters[0].Velocity = (Vector3.Zero);
         mGoalAudioEmitters[1].Velocity = (Vector3.Zero);

         Game.MenuMan.FEHomeBody = new Player( true );
         Game.MenuMan.FEAwayBody = new Player( false );

         // The menu home body gets an 8× scale on top of its location, with a half-turn about Z
         // applied first.
         Matrix CombTrans = new Matrix();
         Matrix MeshScale = Matrix.CreateScale( 8.0f, 8.0f, 8.0f );
         Matrix tmp = Game.MenuMan.FEHomeBody.GetLocation();
         Matrix.Multiply( ref MeshScale, ref tmp, out CombTrans );
         Matrix RootBoneTransform = Matrix.CreateRotationZ( (float)Math.PI );
         Matrix.Multiply( ref RootBoneTransform, ref CombTrans, out CombTrans );

         // The idle clip is advanced by a random 0–500 frames' worth of elapsed time before the
         // first pose update.
         float Offset = 500 * (float)Game.GameMan.SetPieceRand.NextDouble();
         TimeSpan ts = new TimeSpan( (long)(Game.CurrentGameTime.ElapsedGameTime.Ticks * Offset) );

         Game.MenuMan.FEHomeBody.mAnimationPlayer.StartClip( Game.PlayerRend.Anims[ (int)PlayerRenderer.PlayerAnimations.eIdle ], false, false );
         Game.MenuMan.FEHomeBody.mAnimationPlayer.UpdateTimers( ts, ts.TotalSeconds );
         Game.MenuMan.FEHomeBody.mAnimationPlayer.Update( ref CombTrans );
      }

      public void ChooseNewSetPieceController() {
         AwayTeam.ChooseNewSetPieceController();
         HomeTeam.ChooseNewSetPieceController();
      }

      /// <summary>
      /// Moves the chosen side (Away 0 means home) to the first team of the next or previous
      /// division that has teams, wrapping at both ends.
      /// </summary>
      public void ChangeDivDef(int Away, int direction) {
         string Div = AwayTeam.TeamDefinition.LeagueName;
         int index = 0;
         if (Away == 0) {
            Div = HomeTeam.TeamDefinition.LeagueName;
         }

         // If the current league name is missing from DivisionNames, index ends at Count, and the
         // search wraps from there.
         foreach (string n in DivisionNames) {
            if (n == Div) {
               break;
            }
            index++;
         }

         do {
            index += direction;
            if (index < 0) {
               index = DivisionNames.Count - 1;
            } else if (index >= DivisionNames.Count) {
               index = 0;
            }
         } while (Game.MenuMan.CountTeamsInDiv( index ) == 0);

         TeamDef FirstOfNewDiv = Game.MenuMan.GetFirstTeamInLeague( DivisionNames[ index ] );
         if (FirstOfNewDiv == null) {
            return;
         }

         if (Away == 0) {
            HomeTeam.UpdateFromDef( FirstOfNewDiv, false );
         } else {
            AwayTeam.UpdateFromDef( FirstOfNewDiv, false );
         }
      }

      /// <summary>
      /// Steps the chosen side (Away 1 means away) to the next or previous definition in
      /// TeamDefinitions with the same league name, wrapping around. A league with one team lands
      /// back on the current one.
      /// </summary>
      public void ChangeTeamDef(int Away, int direction) {
         int index = 0;
         if (Away == 1) {
            string Div = AwayTeam.TeamDefinition.LeagueName;
            foreach (TeamDef n in TeamDefinitions) {
               if (n == AwayTeam.TeamDefinition) {
                  break;
               }
               index++;
            }

            do {
               index += direction;
               if (index>=TeamDefinitions.Count) {
                  index = 0;
               } else if (index < 0) {
                  index = TeamDefinitions.Count - 1;
               }
            } while (TeamDefinitions[index].LeagueName!=Div);

            AwayTeam.UpdateFromDef( TeamDefinitions[index], false );
         } else {
            string Div = HomeTeam.TeamDefinition.LeagueName;
            foreach (TeamDef n in TeamDefinitions) {
               if (n == HomeTeam.TeamDefinition) {
                  break;
               }
               index++;
            }

            do {
               index += direction;
               if (index>=TeamDefinitions.Count) {
                  index = 0;
               } else if (index < 0) {
                  index = TeamDefinitions.Count - 1;
               }
            } while (TeamDefinitions[index].LeagueName!=Div);

            HomeTeam.UpdateFromDef( TeamDefinitions[index], false );
         }
      }

      /// <summary>
      /// Refreshes every slot's names and gamer picture, and resets this game's and lifetime stats
      /// for local gamers. LoadStats then replaces LifeStats from storage, and team upgrades are
      /// read from the controllers only after that.
      /// </summary>
      public void InitControllers() {
         int j = 0;
         foreach (ControllerInfo n in Controllers) {
            n.SignedInName = GetNameForPadIndexNull( j );

            if (!Game.GameMan.NetworkGame || Game.GameMan.GameNet.IsLocalGamer( j )) {
               n.ContStats.Reset();
               n.LifeStats.Reset();
            }

            // PlayerTag and the gamer picture come from the current menu screen; the picture is
            // looked up by SignedInName.
            n.PlayerTag = Game.MenuMan.CurrentScreen.GetNameForPadIndex( j );
            n.GamerPicTex = Game.MenuMan.CurrentScreen.GetGamerPic( n.SignedInName );
            j++;
         }

         LoadStats();

         HomeTeam.SetUpgradesFromControllers();
         AwayTeam.SetUpgradesFromControllers();
      }

      /// <summary>
      /// Passing-game bonus. Time is added only while some remains and is capped at 60: with 55 s
      /// left, adding 8 gives 60, and the pass still counts.
      /// </summary>
      public void UpdatePassClock(double TimeToAdd) {

         if (TimeRemaining > 0.0) {
            TimeRemaining += TimeToAdd;

            if (TimeRemaining > 60.0) {
               TimeRemaining = 60.0;
            }
            NumPassGamePassesMade++;
         }
      }

      /// <summary>
      /// Passing game only: marks one of away players 1–5 as the next target, never N.
      /// </summary>
      public void SetNextPassGamePassTarget( Player N ) {

         if (Game.GameMan.GameType == eGameTypes.PassingGame) {
            //Clear old ones
            foreach (Player p in AwayTeam.mPlayers) {
               p.mNextPassGamePassTarget = false;
            }

            // (int)(r × 4.999) yields 0–4; when the draw lands on N the method calls itself to
            // draw again.
            int tgt = (int)(SetPieceRand.NextDouble() * 4.999);
            if (AwayTeam.mPlayers[1+tgt] != N) {
               AwayTeam.mPlayers[ 1 + tgt ].mNextPassGamePassTarget = true;
            } else {
               SetNextPassGamePassTarget( N );
            }
         }
      }

      /// <summary>
      /// True within 15 of the away goal, or inside the band 30 wide that lies within 13.716 of the
      /// Y = 0 end line.
      /// </summary>
      private bool InTwoPointBox( Vector3 Pos ) {

         if ((AwayTeam.mOurGoal - Pos).LengthSquared() < 15 * 15) {
            return true;
         } else if (Pos.Y < 13.716f && Math.Abs( Pos.X - Game.PitchRend.WorldDims.X * 0.5f ) < 15f) {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Ten-shot game clock and ball return, run each frame in that mode.
      /// </summary>
      private void Update10ShotGame() {

         if (GameState == eGameState.InPlay) {
            TimeRemaining -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            // A loose ball slower than 2 per second (squared speed under 4) that rests in the
            // two-point area goes back to away player 0 for the next shot.
            if (MatchBall.mState == Ball.BallStates.BallStateNormal && MatchBall.mVel.LengthSquared() < 4) {

               if (InTwoPointBox( MatchBall.mPos )) {
                  if (MatchBall.mHeldBy == null) {
                     MatchBall.mHeldBy = AwayTeam.mPlayers[0];
                     MatchBall.mState = Ball.BallStates.BallStateHeld;
                  }
               }
            }
         }

         // At zero: one whistle, full time, results recorded and saved, and the score overlay. The
         // FullTime test makes this happen once.
         if (TimeRemaining <= 0 && GameState != eGameState.FullTime) {
            if (Game.AudioEnabled) {
               WhistleCue = Game.GameSoundBank.GetCue( "Whistle" );
               WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
               WhistleCue.Play();
            }
            TimeRemaining = 0.0;
            GameState = eGameState.FullTime;
            FinalScoreStats();
            SaveStats();
            Game.OSDRend.DisplayScoreOverlay();
         }
      }

      /// <summary>
      /// Passing game. Catching the ball as the marked target picks a new target, and time counts
      /// down only in play. At zero the game goes to full time without recording results.
      /// </summary>
      private void UpdatePassGame() {
         if (MatchBall.mHeldBy != null && MatchBall.mState == Ball.BallStates.BallStateHeld &&
               MatchBall.mHeldBy.mNextPassGamePassTarget) {
            SetNextPassGamePassTarget( MatchBall.mHeldBy );
         }

         if (GameState == eGameState.InPlay) {
            TimeRemaining -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
         }

         if (TimeRemaining <= 0 && GameState != eGameState.FullTime) {
            if (Game.AudioEnabled) {
               WhistleCue = Game.GameSoundBank.GetCue( "Whistle" );
               WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
               WhistleCue.Play();
            }
            TimeRemaining = 0.0;
            GameState = eGameState.FullTime;
            Game.OSDRend.DisplayScoreOverlay();
         }
      }

      /// <summary>
      /// A play ends when the defending side holds the ball and more than 0.4 s of game time have
      /// passed since it was last touched; then the next play is set up.
      /// </summary>
      private void UpdateDodgeGame() {
         if (Game.GameMan.MatchBall.mHeldBy != null && Game.GameMan.MatchBall.mHeldBy.mHome != HomeTeamPossesion) {
            if (Game.CurrentGameTime.TotalGameTime.TotalSeconds - Game.GameMan.MatchBall.LastTouchedAtTime > 0.4f) {
               if (Game.GameMan.GameState != eGameState.FullTime) {
                  if (Game.AudioEnabled) {
                     Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue( "Whistle" );
                     Game.GameMan.WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
                     Game.GameMan.WhistleCue.Play();
                  }

                  SetUpDodgePlay( false );
               }
            }
         }
      }

      /// <summary>
      /// DodgeFromX play sequencer; it does nothing for other game types. Init true skips the
      /// decrement for the first play. Home runs all its plays first, then away. If the scores are
      /// level once both sets are used, each side gets one more play; otherwise the game goes to
      /// full time. With NumPlaysInGame 5, plays 1–5 are home's and 6–10 away's.
      /// </summary>
      private void SetUpDodgePlay( bool Init ) {
         if (Game.GameMan.GameType == eGameTypes.DodgeFromX) {
            if (HomeTeamPossesion) {
               if (!Init) {
                  NumHomePlays--;
               }
            } else {
               if (!Init) {
                  NumAwayPlays--;
               }
            }

            // The side whose counter is still above zero attacks next, home first.
            if (NumHomePlays > 0) {
               GameState = eGameState.HomeThrow;
               HomeTeamPossesion = true;
            } else if (NumAwayPlays > 0) {

               // On the switch to away plays, home player 1 takes the long stick, away player 1
               // loses it, and ends swap once.
               if (HomeTeamPossesion) {
                  Game.GameMan.HomeTeam.mPlayers[1].LongStick = true;
                  Game.GameMan.HomeTeam.mPlayers[1].PhysUpdateStick();
                  Game.GameMan.AwayTeam.mPlayers[1].LongStick = false;
                  Game.GameMan.AwayTeam.mPlayers[1].PhysUpdateStick();
                  SwapEnds();
               }

               GameState = eGameState.AwayThrow;
               HomeTeamPossesion = false;
            } else if (Game.GameMan.HomeTeam.TeamScore == Game.GameMan.AwayTeam.TeamScore) {
               GameState = eGameState.HomeThrow;
               NumHomePlays = NumAwayPlays = 1;
               HomeTeamPossesion = true;
               SwapEnds();
               Game.GameMan.HomeTeam.mPlayers[1].LongStick = false;
               Game.GameMan.HomeTeam.mPlayers[1].PhysUpdateStick();
               Game.GameMan.AwayTeam.mPlayers[1].LongStick = true;
               Game.GameMan.AwayTeam.mPlayers[1].PhysUpdateStick();
            } else {
               if (GameState != eGameState.FullTime) {
                  GameState = eGameState.FullTime;
                  Game.OSDRend.DisplayScoreOverlay();
               }
               return;
            }

            // The ball starts on the centre line, 1 from the end line the attacking side shoots
            // toward: the high end when that side shoots up.
            PostFaceOffPickUp = true;
            mSetPiecePosn.X = Game.PitchRend.WorldDims.X * 0.5f;
            if (HomeTeamPossesion) {
               if (Game.GameMan.HomeTeam.mShootingUp) {
                  this.mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y - 1.0f;
               } else {
                  this.mSetPiecePosn.Y = 1.0f;
               }
            } else {
               if (Game.GameMan.AwayTeam.mShootingUp) {
                  this.mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y - 1.0f;
               } else {
                  this.mSetPiecePosn.Y = 1.0f;
               }
            }
            MatchBall.mState = Ball.BallStates.BallStateNormal;
            MatchBall.mPos.X = mSetPiecePosn.X;
            MatchBall.mPos.Y = mSetPiecePosn.Y;
            MatchBall.mPos.Z = 0.0f;
            MatchBall.mPrevPos = MatchBall.mPos;
            MatchBall.mVel = Vector3.Zero;
         }
      }

      /// <summary>
      /// Plays StartQ1 to StartQ4 for the coming quarter; nothing in extra time.
      /// </summary>
      public void PlayStartOfQCommentary() {
         if (Game.GameMan.CanIPlayCommentary( 1.0f )) {
            if (Game.GameMan.QuartersPlayed < 4) {
               string Str = "StartQ" + (Game.GameMan.QuartersPlayed + 1).ToString();
               Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( Str );
               Game.GameMan.CommentaryCue.Play();
            }
         }
      }

      /// <summary>
      /// Full restart of a match. It clears replays and all physics bodies, rebuilds goals,
      /// creases, walls and corners, and resets the ball, controllers, teams and officials. It
      /// zeroes scores and clocks, prepares the drill modes and starts the first quarter at a
      /// face-off.
      /// </summary>
      public void ReSet() {
         NetworkErrorDelay = false;
         this.EndGameCommentaryPlayed = false;
         // Starting at 20 s means the first line is not held back by the 1 s gap in
         // CanIPlayCommentary.
         TimeSinceLastCommentary = 20.0f;
         Game.ReplayMan.ReSet();
         mWorld.removeAllBodies();
         ReplayActive = false;
         Game.GameCamera.FullTimeRot = 0;
         Vector2 tmp = new Vector2( Game.PitchRend.GoalPositions[0].X,
            Game.PitchRend.GoalPositions[0].Y );

         // Scale 1: creases and goals keep the sizes their shapes were built with in Init.
         Vector2 tmp2 = new Vector2( 1.0f, 1.0f );
         mCreaseBods[0] = new Body( mWorld, mCreaseShape, float.PositiveInfinity, tmp, 0.0f, tmp2, false );
         mGoalBods[0] = new Body( mWorld, mGoalShape, float.PositiveInfinity, tmp, 0.0f, tmp2, false );
         // The two-point body exists only in the ten-shot game. It uses the away crease material,
         // so it blocks home bodies and the home goalkeeper.
         if (GameType == eGameTypes.TenShotGame) {
            mTwoPointBod = new Body( mWorld, mTwoPointShape, float.PositiveInfinity, Vector2.Zero, 0.0f, tmp2, false );
            mTwoPointBod.Material = AwayCreasePhysMaterial;
         }

         // The second crease and goal keep GoalPositions[0].X and take GoalPositions[1].Y; that
         // goal is turned by π to face the other way.
         tmp.Y = Game.PitchRend.GoalPositions[1].Y;
         mCreaseBods[1] = new Body( mWorld, mCreaseShape, float.PositiveInfinity, tmp, 0.0f, tmp2, false );
         mGoalBods[1] = new Body( mWorld, mGoalShape, float.PositiveInfinity, tmp, (float)Math.PI, tmp2, false );

         // Each wall is the unit square scaled to half-size (10, H/2 + 5) or (W/2 + 5, 10) and
         // centred 10 outside the pitch. The left wall therefore covers x −20 to 0 and y −5 to H +
         // 5.
         if (Game.GameMan.IndoorGame) {
            mPitchBods[0] = new Body( mWorld, mPitchShape, float.PositiveInfinity, new Vector2(-10.0f, Game.PitchRend.WorldDims.Y * 0.5f ),
               0.0f, new Vector2( 10.0f, Game.PitchRend.WorldDims.Y * 0.5f +5.0f ), false );
            mPitchBods[1] = new Body( mWorld, mPitchShape, float.PositiveInfinity, new Vector2(Game.PitchRend.WorldDims.X + 10.0f, Game.PitchRend.WorldDims.Y * 0.5f ),
               0.0f, new Vector2( 10.0f, Game.PitchRend.WorldDims.Y * 0.5f +5.0f ), false );
            mPitchBods[2] = new Body( mWorld, mPitchShape, float.PositiveInfinity, new Vector2(  Game.PitchRend.WorldDims.X * 0.5f, -10.0f ),
               0.0f, new Vector2( Game.PitchRend.WorldDims.X * 0.5f +5.0f, 10.0f ), false );
            mPitchBods[3] = new Body( mWorld, mPitchShape, float.PositiveInfinity, new Vector2(  Game.PitchRend.WorldDims.X * 0.5f, Game.PitchRend.WorldDims.Y + 10.0f ),
               0.0f, new Vector2( Game.PitchRend.WorldDims.X * 0.5f +5.0f, 10.0f ), false );

            // Corners are turned in quarter turns so the filler's square corner sits on each pitch
            // corner; index 3 is at (W, H) and index 2 at (0, H).
            mPitchCorners[0] = new Body( mWorld, mIndoorPitchCorner, float.PositiveInfinity, new Vector2( 0.0f, 0.0f ),
               0.0f, new Vector2( Game.PitchRend.IndoorCornerRadius, Game.PitchRend.IndoorCornerRadius ), false );
            mPitchCorners[1] = new Body( mWorld, mIndoorPitchCorner, float.PositiveInfinity, new Vector2( Game.PitchRend.WorldDims.X, 0.0f ),
               (float)Math.PI / 2.0f, new Vector2( Game.PitchRend.IndoorCornerRadius, Game.PitchRend.IndoorCornerRadius ), false );
            mPitchCorners[3] = new Body( mWorld, mIndoorPitchCorner, float.PositiveInfinity, new Vector2( Game.PitchRend.WorldDims.X, Game.PitchRend.WorldDims.Y ),
               (float)Math.PI, new Vector2( Game.PitchRend.IndoorCornerRadius, Game.PitchRend.IndoorCornerRadius ), false );
            mPitchCorners[2] = new Body( mWorld, mIndoorPitchCorner, float.PositiveInfinity, new Vector2( 0.0f, Game.PitchRend.WorldDims.Y ),
               ( (float)Math.PI / 2.0f ) * 3.0f, new Vector2( Game.PitchRend.IndoorCornerRadius, Game.PitchRend.IndoorCornerRadius ), false );
         }

         mGoalBods[0].Material = GoalObjMaterial;
         mGoalBods[1].Material = GoalObjMaterial;
         GameState = eGameState.FaceOff;
         PostFaceOffPickUp = false;
         mSetPiecePosn.X = Game.PitchRend.WorldDims.X * 0.5f;
         mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y * 0.5f;
         MatchBall.ReSet();
         InitControllers();
         HomeTeam.ReSet();
         AwayTeam.ReSet();
         mOfficials.ReSet();

         Game.GameCamera.SetCamera();

         HomeTeam.TeamScore = 0;
         AwayTeam.TeamScore = 0;
         HomeTeam.Scorers.Clear();
         AwayTeam.Scorers.Clear();
         ExtraTimePlayed = false;
         HomeTeam.UpdateScoreStrings();
         AwayTeam.UpdateScoreStrings();
         Game.OSDRend.ReSet();
         GameClockMS = 0.0;
         ExtraTimePlayed = false;
         // Clients keep the quarter length they already hold.
         if (!NetworkGame || Game.GameMan.GameNet.IAmServer) {
            mQuarterLength = Game.GameSettings.QuarterLength;
         }
         QuartersPlayed = 0;
         QuartersPlayedForCamera = 0;
         Game.PitchRend.ReInitSkyTex();

         HomeTeamPossesion = true;
         NumHomePlays = NumPlaysInGame;
         NumAwayPlays = NumPlaysInGame;
         // Prepares the first dodge play; a no-op for other game types.
         SetUpDodgePlay(true);

         // Passing-game setup: 60 s on the clock and a first target drawn.
         TimeRemaining = 60.0;
         NumPassGamePassesMade = 0;
         SetNextPassGamePassTarget( HomeTeam.mPlayers[0] );

         // Only indoor and pro games set the shot clock here; otherwise it keeps its previous
         // value.
         if (Game.GameMan.IndoorGame) {
            ShotClock = 30.0;
         } else if (Game.GameMan.ProGame) {
            ShotClock = 60.0;
         }

         StartNextQuarter();

         PlayStartOfQCommentary();

         SetDifficultyVars();

         Game.GameCamera.SetCameraOffsets();

         // Crease materials are set last, from AwayTeam.mShootingUp as it stands after the team
         // resets, matching the assignment in SwapEnds.
         if (AwayTeam.mShootingUp) {
            mCreaseBods[1].Material = HomeCreasePhysMaterial;
            mCreaseBods[0].Material = AwayCreasePhysMaterial;
         } else {
            mCreaseBods[1].Material = AwayCreasePhysMaterial;
            mCreaseBods[0].Material = HomeCreasePhysMaterial;
         }
      }

      public void SetDifficultyVars() {
         if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy) {
            this.Highlight = true;
            this.AutoDefend = true;
         } else {
            this.Highlight = false;
            this.AutoDefend = false;
         }
      }

      /// <summary>
      /// Appends the goal to ScorerList and returns the assister it kept. That is the ball's
      /// AssistPlayer, dropped when it played for the other side or when it is the scorer.
      /// </summary>
      private Player AddScorer(Player Scorer, List<GoalInfo> ScorerList) {

         GoalInfo G = new GoalInfo();
         G.Scorer = Scorer;
         G.Assister = Game.GameMan.MatchBall.AssistPlayer;
         if (Game.GameMan.MatchBall.AssistPlayer != null) {
            if (Scorer != null && Scorer.mHome != Game.GameMan.MatchBall.AssistPlayer.mHome) {
               G.Assister = null;
            }
         }
         if (G.Assister == Scorer) {
            G.Assister = null;
         }

         ScorerList.Add( G );

         return G.Assister;
      }

      private int CheckForCollisionWithBar(Vector3 PostPos) {
         return 0;
      }

      /// <summary>
      /// Bounces the ball off one post, a vertical cylinder of radius 0.025 at PostPos, using the
      /// ball's move this frame from mPrevPos to mPos. Returns 1 on a hit and 0 otherwise.
      /// </summary>
      private int CheckForCollisionWithPost(Vector3 PostPos) {

         int RetVal = 0;
         Ball B = Game.GameMan.MatchBall;

         Vector2 WorldDims = Game.PitchRend.WorldDims;

         // Works in post-relative XY; height is checked separately.
         Vector3 SegA = B.mPrevPos - PostPos;
         Vector3 SegB = B.mPos - PostPos;

         SegA.Z = SegB.Z = 0.0f;

         float BarRadius = 0.025f;
         // Line-circle intersection. With D = x1·y2 − x2·y1 (b here) and squared segment length a,
         // the line meets the circle when r²·a − D² > 0. The hit points are (D·dy ±
         // sgn(dy)·dx·√Δ)/a and (−D·dx ± |dy|·√Δ)/a.
         Vector3 AB = SegB - SegA;
         float a = ( AB.X * AB.X + AB.Y * AB.Y );
         float b = ( SegA.X * SegB.Y - SegB.X * SegA.Y );
         float c = BarRadius * BarRadius;
         float bb4ac = c * a - b * b;

         float PostHeight = 1.83f;
         if (Game.GameMan.IndoorGame) {
            PostHeight = 1.22f;
         }

         if (bb4ac > 0) {

            Vector3 Hit1 = new Vector3(), Hit2 = new Vector3(), Dif1, Dif2, HitPoint = new Vector3( 0, 0, 0 );

            if (AB.Y < 0) {
               Hit1.X = (b * AB.Y - AB.X * (float)Math.Sqrt( bb4ac )) / a;
               Hit2.Y = (-b * AB.X - Math.Abs( AB.Y ) * (float)Math.Sqrt( bb4ac )) / a;
            } else {
               Hit1.X = (b * AB.Y + AB.X * (float)Math.Sqrt( bb4ac )) / a;
               Hit2.Y = (-b * AB.X - Math.Abs( AB.Y ) * (float)Math.Sqrt( bb4ac )) / a;
            }

            if (AB.Y < 0) {
               Hit2.X = (b * AB.Y + AB.X * (float)Math.Sqrt( bb4ac )) / a;
               Hit1.Y = (-b * AB.X + Math.Abs( AB.Y ) * (float)Math.Sqrt( bb4ac )) / a;
            } else {
               Hit2.X = (b * AB.Y - AB.X * (float)Math.Sqrt( bb4ac )) / a;
               Hit1.Y = (-b * AB.X + Math.Abs( AB.Y ) * (float)Math.Sqrt( bb4ac )) / a;
            }

            Dif1 = Hit1 - SegA;
            Dif2 = Hit2 - SegA;
            // The intersection nearer the frame's start point is where the ball enters.
            if (Dif1.LengthSquared() < Dif2.LengthSquared()) {
               HitPoint = PostPos + Hit1;
            } else {
               HitPoint = PostPos + Hit2;
            }

            // tChoice is the fraction of this frame's move at which the hit happens. It is
            // measured on the larger axis to avoid dividing by a tiny component, and only hits
            // strictly inside this move count.
            Vector3 tmp = HitPoint - (SegA + PostPos);
            float tChoice = 0;
            if (Math.Abs( tmp.X ) > Math.Abs( tmp.Y )) {
               tChoice = tmp.X / AB.X;
            } else {
               tChoice = tmp.Y / AB.Y;
            }

            if (tChoice > 0 && tChoice < 1) {
               Vector3 HitNormal = HitPoint - PostPos;

               // The ball's height at the hit, interpolated the same way, must be below the post
               // top plus the radius.
               float HitPostHeight = B.mPrevPos.Z + (tChoice * (B.mPos.Z - B.mPrevPos.Z));

               if (HitPostHeight < PostHeight + BarRadius) {

                  HitPoint.Z = B.mPrevPos.Z + (tChoice * (B.mPos.Z - B.mPrevPos.Z));
                  if (HitPoint.Z < PostHeight + BarRadius) {
                     SafeNormalize(ref HitNormal);

                     // Horizontal speed is kept but redirected along the post's outward normal, so
                     // the ball leaves radially; vertical velocity is untouched. The rest of the
                     // frame's travel is then replayed from the hit point with the new velocity.
                     Vector3 OldVel = B.mVel;
                     OldVel.Z = 0.0f;
                     float OldSpeed = OldVel.Length();

                     B.mVel.X = OldSpeed * HitNormal.X;
                     B.mVel.Y = OldSpeed * HitNormal.Y;

                     B.mPos.X = HitPoint.X + (1.0f - tChoice) * B.mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                     B.mPos.Y = HitPoint.Y + (1.0f - tChoice) * B.mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                     RetVal = 1;
                  }
               }
            }
         }

         return RetVal;
      }

      /// <summary>
      /// Looks for the ball crossing either goal line this frame, in either direction, with each
      /// line moved 0.06 toward the back of its goal. The crossing point is interpolated. It counts
      /// as a goal when it is below PostHeight and within PostHeight/2 of the centre in X, which is
      /// ±0.915 outdoors. Returns 1 through GoalScored, otherwise 0, and always 0 while the ball is
      /// held.
      /// </summary>
      private int CheckForGoal( bool PenaltyShootOut ) {

         if (MatchBall.mState == Ball.BallStates.BallStateHeld)
            return 0;

         float PostHeight = 1.83f;
         if (Game.GameMan.IndoorGame) {
            PostHeight = 1.22f;
         }

         // Offset of each checked line behind its goal line.
         float FlyThroughWig = 0.06f;

         {
            float CheckPos = Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset + FlyThroughWig;
            if ( (MatchBall.mPrevPos.Y < CheckPos && MatchBall.mPos.Y>CheckPos) ||
               (MatchBall.mPrevPos.Y > CheckPos && MatchBall.mPos.Y < CheckPos) ) {
               Vector3 Dif = MatchBall.mPos - MatchBall.mPrevPos;
               // t is the fraction of the move taken to reach the line. Example: from Y 9.8 to
               // 10.4 with the line at 10.06, t = 0.26 / 0.6 ≈ 0.43.
               float t = Math.Abs((CheckPos - MatchBall.mPrevPos.Y) / Dif.Y);

               Vector3 HitPos = MatchBall.mPrevPos + t * Dif;

               if (HitPos.Z < PostHeight &&
                  HitPos.X < Game.PitchRend.WorldDims.X * 0.5f + PostHeight * 0.5f &&
                  HitPos.X > Game.PitchRend.WorldDims.X * 0.5f - PostHeight * 0.5f
                  ) {
                  return GoalScored(MatchBall.LastHeldBy);
               }
            }
         }

         {
            float CheckPos = Game.PitchRend.GoalOffset - FlyThroughWig;
            if ( (MatchBall.mPrevPos.Y < CheckPos && MatchBall.mPos.Y>CheckPos) ||
               (MatchBall.mPrevPos.Y > CheckPos && MatchBall.mPos.Y < CheckPos) ) {
               Vector3 Dif = MatchBall.mPos - MatchBall.mPrevPos;
               float t = Math.Abs((CheckPos - MatchBall.mPrevPos.Y) / Dif.Y);

               Vector3 HitPos = MatchBall.mPrevPos + t * Dif;

               if (HitPos.Z < PostHeight &&
                  HitPos.X < Game.PitchRend.WorldDims.X * 0.5f + PostHeight * 0.5f &&
                  HitPos.X > Game.PitchRend.WorldDims.X * 0.5f - PostHeight * 0.5f
                  ) {
                  return GoalScored( MatchBall.LastHeldBy );
               }
            }
         }

         return 0;
      }

      /// <summary>
      /// True when the unit vector from LastShotPos to the ball's current spot has an X part above
      /// 0.7, roughly 45 degrees or more off straight; used only to choose commentary.
      /// </summary>
      private bool GoalFromTightAngle() {
         Vector3 tmp = Game.GameMan.MatchBall.LastShotPos - Game.GameMan.MatchBall.mPos;
         SafeNormalize( ref tmp );
         if (Math.Abs( tmp.X ) > 0.7f) {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Adds the assist, and the goal if the scorer plays for ScorersTeam, to the player stats. In
      /// a league game with humans on the scoring side, it also bumps the league leader counts at
      /// the scorer's and assister's index in the team definition's PlayerInfo list, when that
      /// index fits the count arrays.
      /// </summary>
      private void RecordStats( Player Assister, Player Scorer, Team ScorersTeam ) {

         if (Assister != null) {
            Assister.Stats.NumAssists++;
         }
         if (Scorer != null)
            if (Scorer.mHome == ScorersTeam.mHome) {
               Scorer.Stats.NumGoals++;
            }

         //Data for league stat leaders
         if (Game.GameMan.GameType == GameManager.eGameTypes.LeagueGame) {
            //To check its not the bot that got a goal
            if (ScorersTeam.NumHumanPlayers > 0) {
               int i = 0;
               foreach (sPlayerInfo InfoPl in ScorersTeam.TeamDefinition.PlayerInfo) {
                  if (InfoPl == Scorer.Info) {
                     break;
                  }
                  i++;
               }

               // An index equal to Count means the player was not found in the definition.
               if (i < ScorersTeam.TeamDefinition.PlayerInfo.Count) {
                  if (Game.MenuMan.CurrLeagueCompInfo.GoalsScored != null) {
                     if (Game.MenuMan.CurrLeagueCompInfo.GoalsScored.Length > i) {
                        Game.MenuMan.CurrLeagueCompInfo.GoalsScored[i]++;
                     }
                  }
               }

               if (Assister != null) {
                  i = 0;
                  foreach (sPlayerInfo InfoPl in ScorersTeam.TeamDefinition.PlayerInfo) {
                     if (InfoPl == Assister.Info) {
                        break;
                     }
                     i++;
                  }

                  if (i < ScorersTeam.TeamDefinition.PlayerInfo.Count) {
                     if (Game.MenuMan.CurrLeagueCompInfo.AssistsScored != null) {
                        if (Game.MenuMan.CurrLeagueCompInfo.AssistsScored.Length > i) {
                           Game.MenuMan.CurrLeagueCompInfo.AssistsScored[i]++;
                        }
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// The passing and shooting drills need one press. Otherwise a draw r below 0.1 also gives 1,
      /// and any other draw gives (int)(30 r), from 3 to 29: r = 0.5 needs 15 presses.
      /// </summary>
      private void SetNumFaceOffPressesRequired() {
         if (GameType == GameManager.eGameTypes.PassingGame ||
            GameType == GameManager.eGameTypes.ShootingTraining) {
               NumFaceOffPressesReq = 1;
         } else {
            float MinTime = 0.75f;
            float MaxTime = 1.25f;

            AITimeRandFac = MinTime + (MaxTime-MinTime) * (float)SetPieceRand.NextDouble();

            double Num = SetPieceRand.NextDouble();

            if (Num < 0.1f) {
               NumFaceOffPressesReq = 1;
            } else {
               NumFaceOffPressesReq = (int)(Num * 30);
            }
         }
      }

      /// <summary>
      /// Awards a goal at the ball's current end and runs the goal sequence. That covers restart
      /// setup, the server broadcast, the whistle, freeing the ball, score and stats, crowd and AI
      /// reactions, commentary and the overlay. A 3000 ms celebration follows, after which
      /// TimedGameStateChange restarts play. Always returns 1.
      /// </summary>
      public int GoalScored(Player P) {

         //Work out who needs to pick up button
         SetNumFaceOffPressesRequired();
         Game.OSDRend.ClearFaceOffAlphaLevel();

         if (NetworkGame && GameNet.IAmServer) {
            GameNet.SendGoalMessage(P);
         }

         ChooseNewSetPieceController();
         
         if (Game.AudioEnabled) {
            WhistleCue = Game.GameSoundBank.GetCue("Whistle");
            WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
            WhistleCue.Play();
         }
         MatchBall.mState = Ball.BallStates.BallStateNormal;
         Game.GameMan.MatchBall.mHeldBy = null;
         // Ball Y under 20 is the low end. Away attacks that end when AwayTeam.mShootingUp is
         // false, so away scores there; otherwise home does. The high end mirrors this.
         if (MatchBall.mPos.Y < 20.0f) {
            if (AwayTeam.mShootingUp == false) {

               Player Assister = AddScorer( P, AwayTeam.Scorers );

               // When ProGame is set and the last throw was a shot, an extra point is added for a
               // shot from more than 15 from the conceding goal (squared distance over 225), or
               // for any shot in the ten-shot game, making the goal worth 2.
               if (Game.GameMan.ProGame && Game.GameMan.MatchBall.LastThrowWasAShot) {
                  Vector3 dst = Game.GameMan.MatchBall.LastShotPos - Game.GameMan.HomeTeam.mOurGoal;
                  if (dst.LengthSquared() > 225.0f || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame) {
                     AwayTeam.TeamScore += 1;
                  }
               }

               RecordStats( Assister, P, AwayTeam );
               AwayTeam.TeamScore++;
               AwayTeam.UpdateScoreStrings();
               GameState = eGameState.AwayCelebration;
               mCrowd.GoalScored(false);
               AwayTeam.TeamStats.NumGoalsScored+=1;
               HomeTeam.DoTopLevelAI( Team.GameEvent.GoalScored, false );
               AwayTeam.DoTopLevelAI( Team.GameEvent.GoalScored, false );
            } else {
               Player Assister = AddScorer( P, HomeTeam.Scorers );

               if (Game.GameMan.ProGame && Game.GameMan.MatchBall.LastThrowWasAShot) {
                  Vector3 dst = Game.GameMan.MatchBall.LastShotPos - Game.GameMan.AwayTeam.mOurGoal;
                  if (dst.LengthSquared() > 225.0f || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame) {
                     HomeTeam.TeamScore += 1;
                  }
               }

               RecordStats( Assister, P, HomeTeam );
               HomeTeam.TeamScore+=1;
               HomeTeam.UpdateScoreStrings();
               GameState = eGameState.HomeCelebration;
               mCrowd.GoalScored(true);
               HomeTeam.TeamStats.NumGoalsScored+=1;
               HomeTeam.DoTopLevelAI( Team.GameEvent.GoalScored, true );
               AwayTeam.DoTopLevelAI( Team.GameEvent.GoalScored, true );
            }
         } else {
            if (AwayTeam.mShootingUp == false) {

               Player Assister = AddScorer( P, HomeTeam.Scorers );

               if (Game.GameMan.ProGame && Game.GameMan.MatchBall.LastThrowWasAShot) {
                  Vector3 dst = Game.GameMan.MatchBall.LastShotPos - Game.GameMan.AwayTeam.mOurGoal;
                  if (dst.LengthSquared() > 225.0f || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame) {
                     HomeTeam.TeamScore += 1;
                  }
               }

               RecordStats( Assister, P, HomeTeam );
               HomeTeam.TeamScore+=1;
               HomeTeam.UpdateScoreStrings();
               GameState = eGameState.HomeCelebration;
               mCrowd.GoalScored(true);
               HomeTeam.TeamStats.NumGoalsScored+=1;
               HomeTeam.DoTopLevelAI( Team.GameEvent.GoalScored, true );
               AwayTeam.DoTopLevelAI( Team.GameEvent.GoalScored, true );
            } else {
               Player Assister = AddScorer( P, AwayTeam.Scorers );
               RecordStats( Assister, P, AwayTeam );
               AwayTeam.TeamScore++;

               if (Game.GameMan.ProGame && Game.GameMan.MatchBall.LastThrowWasAShot) {
                  Vector3 dst = Game.GameMan.MatchBall.LastShotPos - Game.GameMan.HomeTeam.mOurGoal;
                  if (dst.LengthSquared() > 225.0f || Game.GameMan.GameType == GameManager.eGameTypes.TenShotGame) {
                     AwayTeam.TeamScore += 1;
                  }
               }

               AwayTeam.UpdateScoreStrings();
               GameState = eGameState.AwayCelebration;
               mCrowd.GoalScored(false);
               AwayTeam.TeamStats.NumGoalsScored+=1;
               HomeTeam.DoTopLevelAI( Team.GameEvent.GoalScored, false );
               AwayTeam.DoTopLevelAI( Team.GameEvent.GoalScored, false );
            }
         }

         // Commentary takes the first case that applies: a tight angle, a goal within 4 s of the
         // team's TimeSinceAtX, a controller-credited assist, or a generic line.
         if (CanIPlayCommentary( 1.0f )) {
            if (GoalFromTightAngle()) {
               CommentaryCue = Game.CommentarySoundBank.GetCue( "TightAngleGoal" );
            } else if (P.mOurTeam.TimeSinceAtX < 4) {
               CommentaryCue = Game.CommentarySoundBank.GetCue( "GoalFromX" );
            } else if (MatchBall.AssistControllerIndex != -1) {
               CommentaryCue = Game.CommentarySoundBank.GetCue( "GoalAfterPass" );
            } else {
               CommentaryCue = Game.CommentarySoundBank.GetCue( "GenericGoal" );
            }

            CommentaryCue.Play();
         }

         if (GameType != eGameTypes.TenShotGame && GameType != eGameTypes.ShootingTraining) {
            Game.OSDRend.DisplayScoreOverlay();
         }

         // Restart is placed at the centre of the pitch.
         this.GameStateChangeTimer = 3000;
         mSetPiecePosn.X = Game.PitchRend.WorldDims.X * 0.5f;
         mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y * 0.5f;

         //Record Team Stats
         if (MatchBall.LastThrownByControllerIndex != -1) {
            int team = 0;
            if (!P.mHome) {
               team = 1;
            }
            if (Controllers[MatchBall.LastThrownByControllerIndex].Team==team) {
               Controllers[MatchBall.LastThrownByControllerIndex].ContStats.NumGoalsScored++;
            }
            
            if (MatchBall.AssistControllerIndex != -1 &&
               Controllers[MatchBall.AssistControllerIndex].Team==team) {
               Controllers[MatchBall.AssistControllerIndex].ContStats.Assists++;
               if (team == 0) {
                  HomeTeam.TeamStats.Assists++;
               } else {
                  AwayTeam.TeamStats.Assists++;
               }
            }
         }

         return 1;
      }

      /// <summary>
      /// Gamertag for a controller slot, or null. In a network game slot i is the i-th gamer in the
      /// session; locally it is the signed-in gamer on PlayerIndex i.
      /// </summary>
      public string GetNameForPadIndexNull(int padi) {

         if (Game.GameMan.NetworkGame) {

            if (Game.GameMan.GameNet.NetSession != null) {
               if (Game.GameMan.GameNet.NetSession.AllGamers.Count > padi) {
                  return Game.GameMan.GameNet.NetSession.AllGamers[ padi ].Gamertag;
               }
            }

            return null;
         } else {
            foreach (SignedInGamer GamerX in Gamer.SignedInGamers) {
               if ((int)GamerX.PlayerIndex == padi) {
                  return GamerX.Gamertag;
               }
            }

         }
         return null;
      }

      /// <summary>
      /// Records the result on the server or in local play: team wins, losses and ties, and
      /// controller results by each slot's Team. Each slot's money is then worked out, a win in the
      /// league final adds 1000, and the game's money is added to CareerEarnings. The server sends
      /// the stats afterwards.
      /// </summary>
      private void FinalScoreStats() {

         if (Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IAmServer) {
            return;
         }

         if (AwayTeam.TeamScore == HomeTeam.TeamScore) {
            AwayTeam.TeamStats.NumTies++;
            HomeTeam.TeamStats.NumTies++;

            // A tie is counted on all nine slots, including unassigned ones; wins and losses go
            // only to slots with Team 0 or 1.
            for (int i = 0; i < this.Controllers.Length; i++) {
               Controllers[ i ].ContStats.NumTies++;
            }
         } else if (AwayTeam.TeamScore > HomeTeam.TeamScore) {
            AwayTeam.TeamStats.NumWins++;
            HomeTeam.TeamStats.NumLosses++;

            for (int i = 0; i < this.Controllers.Length; i++) {
               if (Controllers[i].Team == 0) {
                  Controllers[i].ContStats.NumLosses++;
               } else if ( Controllers[i].Team == 1 ) {
                  Controllers[i].ContStats.NumWins++;
               }
            }
         } else {
            AwayTeam.TeamStats.NumLosses++;
            HomeTeam.TeamStats.NumWins++;

            for (int i = 0; i < this.Controllers.Length; i++) {
               if (Controllers[i].Team == 0) {
                  Controllers[i].ContStats.NumWins++;
               } else if ( Controllers[i].Team == 1 ) {
                  Controllers[i].ContStats.NumLosses++;
               }
            }
         }

         foreach (GameManager.ControllerInfo Cont in Controllers) {
            Cont.ContStats.CalcMoneyFromStats();

            //Finally add on the match money amount if a league
            if (Game.GameMan.GameType == GameManager.eGameTypes.LeagueGame &&
               Game.MenuMan.CurrLeagueCompInfo.WeekNo > Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames ) {

               // The playoff round size halves once per playoff week. Example: a bracket of 8 in
               // week 12 after 10 regular weeks gives 8 → 4 → 2, the final.
               int NumInRound = Game.MenuMan.CurrLeagueCompInfo.NumTeamsInBracket;
               for (int i = 0; i < Game.MenuMan.CurrLeagueCompInfo.WeekNo - Game.MenuMan.CurrLeagueCompInfo.NumRegularSeasonGames; i++) {
                  NumInRound /= 2;
               }

               //The final, so give them a winners bonus also
               if (NumInRound == 2 && Cont.ContStats.NumWins > 0) {
                  Cont.ContStats.Money += 1000;
               }
            }

            // ContStats is reset for local gamers by InitControllers at each ReSet, so this adds
            // one game's money.
            Cont.ContStats.CareerEarnings += Cont.ContStats.Money;
         }

         if (Game.GameMan.NetworkGame && Game.GameMan.GameNet.IAmServer) {
            Game.GameMan.GameNet.SendFinalStats();
         }
      }

      /// <summary>
      /// Reads each local signed-in gamer's lifetime stats as XML from gamertag.Stats in the save
      /// container; a missing file leaves LifeStats freshly reset. Remote and unnamed slots are
      /// skipped, and any exception ends the loop with an error dialog.
      /// </summary>
      public void LoadStats() {
         try {

            if (Game.SaveDevice == null) {
               return;
            }

            if (!Game.SaveDevice.IsConnected) {
               return;
            }

            for (int i = 0; i < Controllers.Length; i++) {

               if (Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IsLocalGamer( i )) {
                  continue;
               }

               string Name = GetNameForPadIndexNull( i );
               if (Name == null) {
                  continue;
               }

               StorageContainer container = Game.SaveDevice.OpenContainer( Game.MenuMan.GetContainerName() );
               string FileName = Path.Combine( container.Path, Name + ".Stats" );

               Controllers[i].LifeStats.Reset();
               if (File .Exists(FileName)) {
                  // Open the file.
                  Stream stream = File.OpenRead( FileName );

                  // Read the data from the file.
                  XmlSerializer serializer = new XmlSerializer( typeof( Team.Stats ) );
                  Team.Stats P = (Team.Stats)serializer.Deserialize( stream );
                  // Every loaded record gets its base equipment before it replaces LifeStats.
                  P.GiveBaseEquipment();
                  Controllers[i].LifeStats = P;

                  // Close the file.
                  stream.Close();
               }
               container.Dispose();
            }

         } catch (Exception) {
            Game.MenuMan.PopInfoDialog( "Error Loading Stats" );
         }
      }

      /// <summary>
      /// For each named local slot it re-reads the stored lifetime record, or starts from a reset
      /// one, adds this game's ContStats and writes the record back over the file. A failure closes
      /// whatever was open, shows a dialog and moves on to the next slot.
      /// </summary>
      public void SaveStats() {


         if (Game.SaveDevice == null) {
            return;
         }

         if (!Game.SaveDevice.IsConnected) {
            return;
         }

         for (int i = 0; i < Controllers.Length; i++) {
            string Name = GetNameForPadIndexNull( i );

            // In a network game a slot is saved only when that session gamer is local and matches
            // the slot's signed-in name; the session is locked while this is checked.
            if (Game.GameMan.NetworkGame) {
               Name = null;
               if (Game.GameMan.GameNet.NetSession != null) {
                  lock (Game.GameMan.GameNet.NetSession) {
                     if (Game.GameMan.GameNet.NetSession.AllGamers.Count > i) {
                        if (Game.GameMan.GameNet.NetSession.AllGamers[i].IsLocal) {
                           if (Controllers[ i ].SignedInName == Game.GameMan.GameNet.NetSession.AllGamers[ i ].Gamertag) {
                              Name = Controllers[ i ].SignedInName;
                           }
                        }
                     }
                  }
               }
            }

            if (Name != null) {
               StorageContainer container = null;
               Stream stream = null;
               Stream streamX = null;
               try {

                  container = Game.SaveDevice.OpenContainer( Game.MenuMan.GetContainerName() );
                  string FileName = Path.Combine(container.Path, Name + ".Stats");

                  Controllers[i].LifeStats.Reset();
                  if (File.Exists(FileName)) {
                     // Open the file.
                     stream = File.OpenRead(FileName);

                     // Read the data from the file.
                     XmlSerializer serializer = new XmlSerializer(typeof(Team.Stats));
                     Team.Stats P = (Team.Stats)serializer.Deserialize(stream);
                     Controllers[i].LifeStats = P;

                     // Close the file.
                     stream.Close();
                  }

                  // The sum starts from the file's current contents, which replace the in-memory
                  // LifeStats just before this.
                  Controllers[i].LifeStats.Add( Controllers[i].ContStats );

                  // Create the file.
                  streamX = File.Create( FileName );

                  // Convert the object to XML data and put it in the stream.
                  XmlSerializer serializerX = new XmlSerializer( typeof( Team.Stats ) );
                  serializerX.Serialize( streamX, Controllers[i].LifeStats );

                  // Close the file.
                  streamX.Close();

                  container.Dispose();

               } catch (Exception) {
                  if (stream != null) {
                     stream.Close();
                  }
                  if (streamX != null) {
                     streamX.Close();
                  }
                  if (container != null) {
                     container.Dispose();
                  }
                  Game.MenuMan.PopInfoDialog( "Error Saving Stats" );
               }
            }
         }
      }

      public bool ExtraTimePlayed = false;
      /// <summary>
      /// Match time in ms across all quarters. EndQuarter snaps it to the quarter boundary, and
      /// CheckForOutOfPlay ends a quarter once it passes mQuarterLength × (QuartersPlayed + 1)
      /// seconds.
      /// </summary>
      public double GameClockMS = 0;

      /// <summary>
      /// Closes a quarter. It frees the face-off takers, tells clients, resets the shot clock,
      /// counts the quarter and snaps the clock, then returns to a face-off with a loose ball. It
      /// whistles, plays end-of-quarter commentary, and then chooses between swapping ends and full
      /// time.
      /// </summary>
      public void EndQuarter() {

         SetNumFaceOffPressesRequired();

         // Takers still crouched for a face-off go back to normal and idle.
         if (HomeTeam.SetPieceTaker != null) {
            if (HomeTeam.SetPieceTaker.mState == Player.PlayerState.eFacingOff) {
               HomeTeam.SetPieceTaker.mState = Player.PlayerState.eNormal;
               HomeTeam.SetPieceTaker.mAnimationPlayer.StartClip( Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], true, false );
            }
         }
         if (AwayTeam.SetPieceTaker != null) {
            if (AwayTeam.SetPieceTaker.mState == Player.PlayerState.eFacingOff) {
               AwayTeam.SetPieceTaker.mState = Player.PlayerState.eNormal;
               AwayTeam.SetPieceTaker.mAnimationPlayer.StartClip( Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eIdle], true, false );
            }
         }

         Game.OSDRend.ClearFaceOffAlphaLevel();

         if (NetworkGame && GameNet.IAmServer) {
            GameNet.SendEndOfQuarter();
         }
         ReSetShotClock();

         QuartersPlayed++;
         // Example: with 180 s quarters, after the second quarter the clock reads 180 × 2 × 1000 =
         // 360000 ms.
         GameClockMS = Game.GameMan.mQuarterLength * QuartersPlayed * 1000.0f;
         GameState = eGameState.FaceOff;
         PostFaceOffPickUp = false;

         // The ball is dropped by its holder and left loose for the next face-off.
         if (Game.GameMan.MatchBall.mHeldBy != null) {
            Game.GameMan.MatchBall.mHeldBy.DropBall();
         }
         Game.GameMan.MatchBall.mHeldBy = null;
         Game.GameMan.MatchBall.mState = Ball.BallStates.BallStateNormal;

         Game.OSDRend.mDisplayFaceOffTimers = false;
         Game.OSDRend.mDisplayFaceOffPrompt = false;

         Game.GameCamera.SetCameraOffsets();

         if (Game.AudioEnabled) {
            Game.GameMan.WhistleCue = Game.GameSoundBank.GetCue( "HalfTimeWhistle" );
            Game.GameMan.WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
            Game.GameMan.WhistleCue.Play();
         }

         if (Game.GameMan.CanIPlayCommentary( 1.0f )) {
            if (QuartersPlayed <= 4) {
               string Str = "EndQ" + QuartersPlayed.ToString();
               Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( Str );
               EndGameCommentaryPlayed = true;
               Game.GameMan.CommentaryCue.Play();
            }
         }

         // One-on-one training: only a tie after the first period continues. From then on
         // QuartersPlayed > 0, so TimedGameStateChange ends the game after the next goal.
         if (GameType == eGameTypes.OneOnOneTraining) {

            if (QuartersPlayed == 1 && HomeTeam.TeamScore == AwayTeam.TeamScore) {

               mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X;
               mSetPiecePosn.Y = 0.5f * Game.PitchRend.WorldDims.Y;
               SwapEnds();
            } else {
               GameState = eGameState.FullTime;
               
               FinalScoreStats();
               SaveStats();

               Game.OSDRend.DisplayScoreOverlay();
            }
         } else {
            // Quarters 1–3 swap ends. After the fourth, a tie gives extra time with QuartersPlayed
            // left at 4; CheckForOutOfPlay never times that out, so the next goal ends the game
            // through TimedGameStateChange and EndQuarter.
            if (QuartersPlayed < 4) {
               mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X;
               mSetPiecePosn.Y = 0.5f * Game.PitchRend.WorldDims.Y;
               SwapEnds();
            } else {
               if (QuartersPlayed == 4 && HomeTeam.TeamScore == AwayTeam.TeamScore) {
                  mSetPiecePosn.X = 0.5f * Game.PitchRend.WorldDims.X;
                  mSetPiecePosn.Y = 0.5f * Game.PitchRend.WorldDims.Y;

                  SwapEnds();
                  ExtraTimePlayed = true;
               } else {
                  GameState = eGameState.FullTime;
                  
                  FinalScoreStats();
                  SaveStats();
               
                  Game.OSDRend.DisplayScoreOverlay();
               }
            }
         }
      }

      /// <summary>
      /// True when a SetPieceRand roll falls at or under ChanceOfPlaying and nothing blocks it.
      /// Nothing plays in training modes or with audio off, within 1 s of the last line, or while
      /// the current cue is playing or preparing. A chance of 1.0 always passes the roll.
      /// </summary>
      public bool CanIPlayCommentary( float ChanceOfPlaying ) {

         if (Game.GameMan.IsTrainingMatch() == false && Game.AudioEnabled) {
            if (Game.GameMan.SetPieceRand.NextDouble() <= ChanceOfPlaying) {

               if (TimeSinceLastCommentary < 1.0f) {
                  return false;
               }

               if (Game.GameMan.CommentaryCue == null) {
                  return true;
               }

               if (!Game.GameMan.CommentaryCue.IsPlaying && !Game.GameMan.CommentaryCue.IsPreparing) {
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Runs once when GameStateChangeTimer expires. A celebration ends the quarter when
      /// QuartersPlayed is 4 (extra time) or after the first one-on-one period, and otherwise
      /// restarts at a face-off. DelayBeforeSetPiece enters mSetPiece with the ball stopped at
      /// mSetPiecePosn.
      /// </summary>
      public void TimedGameStateChange() {

         switch (GameState) {
            case eGameState.HomeCelebration:
            case eGameState.AwayCelebration:
               PlayedFaceOffCommentary = false;
               // Called as each celebration ends, so a goal in extra time or after the first
               // one-on-one period reaches EndQuarter here.
               if (QuartersPlayed == 4 || (QuartersPlayed > 0 && Game.GameMan.GameType == eGameTypes.OneOnOneTraining)) {
                  EndQuarter();
               } else {
                  GameState = eGameState.FaceOff;

                  //We hit post game, return back to shooting
                  if (GameType == eGameTypes.ShootingTraining || GameType == eGameTypes.TenShotGame) {                     
                     // The shooting drill and ten-shot game skip the face-off and give the ball
                     // back to home player 0 if nobody has it.
                     GameState = eGameState.InPlay;
                     if (MatchBall.mHeldBy == null) {
                        MatchBall.mHeldBy = HomeTeam.mPlayers[0];
                        MatchBall.mState = Ball.BallStates.BallStateHeld;
                     }
                  }

                  PostFaceOffPickUp = false;
                  SetUpDodgePlay(false);
               }
               break;
            case eGameState.HalfTime:
               StartNextQuarter();
               break;
            // The ball is placed and stopped, spin included, as the set piece begins.
            case eGameState.DelayBeforeSetPiece:
               GameState = mSetPiece;
               MatchBall.mPos.X = mSetPiecePosn.X;
               MatchBall.mPos.Y = mSetPiecePosn.Y;
               MatchBall.mPos.Z = 0.0f;
               MatchBall.mPrevPos = MatchBall.mPos;
               MatchBall.mVel = Vector3.Zero;
               MatchBall.mAngVel = Vector3.Zero;
               break;
            case eGameState.HomeThrow:
            case eGameState.AwayThrow:
            case eGameState.FaceOff:
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// Fade callback on clients: only the camera quarter is updated.
      /// </summary>
      private void SlowSwapEnds() {
         QuartersPlayedForCamera = QuartersPlayed;
         Game.GameCamera.SetCameraOffsets();
      }

      /// <summary>
      /// Fade callback on the server or in local play. It moves every player straight to its new
      /// target position, clears network smoothing, flags a full position update for clients, shows
      /// the stat overlay outside training and updates the camera.
      /// </summary>
      private void FastSwapEnds() {
         //Just immediately move players to opposite positions
         HomeTeam.AutoSwapMiddie();
         AwayTeam.AutoSwapMiddie();
         HomeTeam.UpdateTargetPosns();
         AwayTeam.UpdateTargetPosns();
         foreach (Player i in HomeTeam.mPlayers) {
            i.SetPos( i.mTargetPos.X,
               i.mTargetPos.Y );
            i.mNetworkSmoothVector = Vector3.Zero;
         }
         foreach (Player i in AwayTeam.mPlayers) {
            i.SetPos( i.mTargetPos.X,
               i.mTargetPos.Y );
            i.mNetworkSmoothVector = Vector3.Zero;
         }

         Game.GameMan.GameNet.SendFullPositionChangeMessage = true;

         if (!IsTrainingMatch()) {
            Game.OSDRend.DisplayStatOverlay();
         }

         QuartersPlayedForCamera = QuartersPlayed;
         Game.GameCamera.SetCameraOffsets();
      }

      /// <summary>
      /// Turns both teams and every squad player around, moves each team's goal and its point
      /// 18.288 out from it to the other end, and swaps the crease materials to match. Player moves
      /// wait for the fade's darkest point. If a fade is already running, TriggerFade drops this
      /// request and its callback never runs.
      /// </summary>
      public void SwapEnds() {
         AwayTeam.mShootingUp = !AwayTeam.mShootingUp;
         HomeTeam.mShootingUp = !HomeTeam.mShootingUp;

         foreach (Player i in AwayTeam.mSquad) {
            i.mShootingUp = AwayTeam.mShootingUp;
         }
         foreach (Player i in HomeTeam.mSquad) {
            i.mShootingUp = HomeTeam.mShootingUp;
         }

         // Away shooting up defends the low end, so away's point lies 18.288 above its goal line
         // and home's 18.288 below the high one.
         if (AwayTeam.mShootingUp) {
            AwayTeam.mOurGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
            AwayTeam.mOurGoal.Y = Game.PitchRend.GoalOffset;
            AwayTeam.mOurGoal.Z = 0.0f;
            AwayTeam.mJustOutsideOurBoxPos = AwayTeam.mOurGoal;
            AwayTeam.mJustOutsideOurBoxPos.Y += 18.288f;

            HomeTeam.mOurGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
            HomeTeam.mOurGoal.Y = Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset;
            HomeTeam.mOurGoal.Z = 0.0f;
            HomeTeam.mJustOutsideOurBoxPos = HomeTeam.mOurGoal;
            HomeTeam.mJustOutsideOurBoxPos.Y -= 18.288f;

            mCreaseBods[1].Material = HomeCreasePhysMaterial;
            mCreaseBods[0].Material = AwayCreasePhysMaterial;

         } else {
            AwayTeam.mOurGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
            AwayTeam.mOurGoal.Y = Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset;
            AwayTeam.mOurGoal.Z = 0.0f;
            AwayTeam.mJustOutsideOurBoxPos = AwayTeam.mOurGoal;
            AwayTeam.mJustOutsideOurBoxPos.Y -= 18.288f;

            HomeTeam.mOurGoal.X = Game.PitchRend.WorldDims.X * 0.5f;
            HomeTeam.mOurGoal.Y = Game.PitchRend.GoalOffset;
            HomeTeam.mOurGoal.Z = 0.0f;
            HomeTeam.mJustOutsideOurBoxPos = HomeTeam.mOurGoal;
            HomeTeam.mJustOutsideOurBoxPos.Y += 18.288f;

            mCreaseBods[0].Material = HomeCreasePhysMaterial;
            mCreaseBods[1].Material = AwayCreasePhysMaterial;
         }



         // The callback runs at the fade's midpoint: 1250 ms into a 2500 ms fade locally or on the
         // server, and 1750 ms into 3500 ms on clients.
         if (!Game.GameMan.NetworkGame || Game.GameMan.GameNet.IAmServer) {
            Game.GameMan.TriggerFade( 2500.0f, FastSwapEnds );
         } else {
            Game.GameMan.TriggerFade( 3500.0f, SlowSwapEnds );
         }
      }

      /// <summary>
      /// After a shot goes out, the throw goes to the side with the player nearest the ball,
      /// compared by squared distance starting from H². The drills always give it to away. The shot
      /// clock is reset.
      /// </summary>
      private void SetGSFromOOBShot() {
         if (GameType == eGameTypes.PassingGame || GameType == eGameTypes.ShootingTraining || GameType == eGameTypes.TenShotGame) {
               mSetPiece = eGameState.AwayThrow;
         } else {
            float MinH = Game.PitchRend.WorldDims.Y * Game.PitchRend.WorldDims.Y;
            float MinA = Game.PitchRend.WorldDims.Y * Game.PitchRend.WorldDims.Y;
            foreach (Player i in HomeTeam.mPlayers) {
               Vector3 tmp = Game.GameMan.MatchBall.mPos - i.GetPos();
               float d = tmp.LengthSquared();
               if (d < MinH) {
                  MinH = d;
               }
            }
            foreach (Player i in AwayTeam.mPlayers) {
               float d = (Game.GameMan.MatchBall.mPos - i.GetPos()).LengthSquared();
               if (d < MinA) {
                  MinA = d;
               }
            }

            // On equal distances home gets the throw.
            if (MinH <= MinA) {
               mSetPiece = eGameState.HomeThrow;
            } else {
               mSetPiece = eGameState.AwayThrow;
            }
         }

         ReSetShotClock();
      }

      /// <summary>
      /// Back to a face-off, followed by one update of each team.
      /// </summary>
      public void StartNextQuarter() {
         GameState = eGameState.FaceOff;
         PostFaceOffPickUp = false;
         HomeTeam.Update();
         AwayTeam.Update();
      }

      /// <summary>
      /// Indoor walls for the ball. In each rounded corner zone, a ball farther than
      /// IndoorCornerRadius from the corner's centre is pulled back onto the arc, and its XY
      /// velocity is mirrored about the arc's normal. The straight walls then clamp the position to
      /// the pitch and flip any velocity component still pointing outward.
      /// </summary>
      private void DoWallCollision() {

         float Distance = 0.0f;

         if (MatchBall.mPos.X < Game.PitchRend.IndoorCornerRadius) {
            if (MatchBall.mPos.Y < Game.PitchRend.IndoorCornerRadius) {

               Vector3 CornerCenter = new Vector3( Game.PitchRend.IndoorCornerRadius, Game.PitchRend.IndoorCornerRadius, 0 );
               Vector3 Normal = MatchBall.mPos - CornerCenter;
               Normal.Z = 0.0f;

               Distance = Normal.Length();

               if (Distance > Game.PitchRend.IndoorCornerRadius) {
                  //First pick up ball that does not intersect
                  Normal.Normalize();
                  Normal = -Normal;
                  MatchBall.mPos += Normal * (Distance - Game.PitchRend.IndoorCornerRadius);

                  //Now do the physics part based on a reflection that is tangential to the wall at the intersection point
                  Normal = CornerCenter - MatchBall.mPos;
                  Normal.Z = 0.0f;
                  Normal.Normalize();
                  // With n the unit vector toward the centre, the matrix applied to −v equals v −
                  // 2(v·n)n, a mirror bounce; Z is unchanged. Example: n = (1, 0), v = (−3, 2)
                  // gives (3, 2).
                  Vector3 OldVel = -MatchBall.mVel;
                  MatchBall.mVel.X =
                      OldVel.X * (Normal.X * Normal.X - Normal.Y * Normal.Y) +
                      OldVel.Y * (2.0f * Normal.X * Normal.Y);

                  MatchBall.mVel.Y =
                     OldVel.X * (2.0f * Normal.X * Normal.Y) +
                     OldVel.Y * (Normal.Y * Normal.Y - Normal.X * Normal.X);
               }

            } else if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y - Game.PitchRend.IndoorCornerRadius) {

               Vector3 CornerCenter = new Vector3( Game.PitchRend.IndoorCornerRadius, Game.PitchRend.WorldDims.Y - Game.PitchRend.IndoorCornerRadius, 0 );
               Vector3 Normal = MatchBall.mPos - CornerCenter;
               Normal.Z = 0.0f;

               Distance = Normal.Length();

               if (Distance > Game.PitchRend.IndoorCornerRadius) {
                  //First pick up ball that does not intersect
                  Normal.Normalize();
                  Normal = -Normal;
                  MatchBall.mPos += Normal * (Distance - Game.PitchRend.IndoorCornerRadius);

                  //Now do the physics part based on a reflection that is tangential to the wall at the intersection point
                  Normal = CornerCenter - MatchBall.mPos;
                  Normal.Z = 0.0f;
                  Normal.Normalize();
                  Vector3 OldVel = -MatchBall.mVel;
                  MatchBall.mVel.X =
                      OldVel.X * (Normal.X * Normal.X - Normal.Y * Normal.Y) +
                      OldVel.Y * (2.0f * Normal.X * Normal.Y);

                  MatchBall.mVel.Y =
                     OldVel.X * (2.0f * Normal.X * Normal.Y) +
                     OldVel.Y * (Normal.Y * Normal.Y - Normal.X * Normal.X);
               }
            }
         } else if (MatchBall.mPos.X > Game.PitchRend.WorldDims.X - Game.PitchRend.IndoorCornerRadius) {
            if (MatchBall.mPos.Y < Game.PitchRend.IndoorCornerRadius) {

               Vector3 CornerCenter = new Vector3( Game.PitchRend.WorldDims.X - Game.PitchRend.IndoorCornerRadius, Game.PitchRend.IndoorCornerRadius, 0 );
               Vector3 Normal = MatchBall.mPos - CornerCenter;
               Normal.Z = 0.0f;

               Distance = Normal.Length();

               if (Distance > Game.PitchRend.IndoorCornerRadius) {
                  //First pick up ball that does not intersect
                  Normal.Normalize();
                  Normal = -Normal;
                  MatchBall.mPos += Normal * (Distance - Game.PitchRend.IndoorCornerRadius);

                  //Now do the physics part based on a reflection that is tangential to the wall at the intersection point
                  Normal = CornerCenter - MatchBall.mPos;
                  Normal.Z = 0.0f;
                  Normal.Normalize();
                  Vector3 OldVel = -MatchBall.mVel;
                  MatchBall.mVel.X =
                      OldVel.X * (Normal.X * Normal.X - Normal.Y * Normal.Y) +
                      OldVel.Y * (2.0f * Normal.X * Normal.Y);

                  MatchBall.mVel.Y =
                     OldVel.X * (2.0f * Normal.X * Normal.Y) +
                     OldVel.Y * (Normal.Y * Normal.Y - Normal.X * Normal.X);
               }
            } else if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y - Game.PitchRend.IndoorCornerRadius) {

               Vector3 CornerCenter = new Vector3( Game.PitchRend.WorldDims.X - Game.PitchRend.IndoorCornerRadius, Game.PitchRend.WorldDims.Y - Game.PitchRend.IndoorCornerRadius, 0 );
               Vector3 Normal = MatchBall.mPos - CornerCenter;
               Normal.Z = 0.0f;

               Distance = Normal.Length();

               if (Distance > Game.PitchRend.IndoorCornerRadius) {
                  //First pick up ball that does not intersect
                  Normal.Normalize();
                  Normal = -Normal;
                  MatchBall.mPos += Normal * (Distance - Game.PitchRend.IndoorCornerRadius);

                  //Now do the physics part based on a reflection that is tangential to the wall at the intersection point
                  Normal = CornerCenter - MatchBall.mPos;
                  Normal.Z = 0.0f;
                  Normal.Normalize();
                  Vector3 OldVel = -MatchBall.mVel;
                  MatchBall.mVel.X =
                      OldVel.X * (Normal.X * Normal.X - Normal.Y * Normal.Y) +
                      OldVel.Y * (2.0f * Normal.X * Normal.Y);

                  MatchBall.mVel.Y =
                     OldVel.X * (2.0f * Normal.X * Normal.Y) +
                     OldVel.Y * (Normal.Y * Normal.Y - Normal.X * Normal.X);
               }
            }
         }

         // The ball is clamped at the straight walls, and a velocity component is flipped only
         // while it still points out, so a ball already coming back is not turned around again.
         if (MatchBall.mPos.X < 0) {
            MatchBall.mPos.X = 0;
            if (MatchBall.mVel.X < 0.0f) {
               MatchBall.mVel.X = -MatchBall.mVel.X;
            }
         }

         if (MatchBall.mPos.X > Game.PitchRend.WorldDims.X) {
            MatchBall.mPos.X = Game.PitchRend.WorldDims.X;
            if (MatchBall.mVel.X > 0.0f) {
               MatchBall.mVel.X = -MatchBall.mVel.X;
            }
         }

         if (MatchBall.mPos.Y < 0) {
            MatchBall.mPos.Y = 0;
            if (MatchBall.mVel.Y < 0.0f) {
               MatchBall.mVel.Y = -MatchBall.mVel.Y;
            }
         }

         if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y) {
            MatchBall.mPos.Y = Game.PitchRend.WorldDims.Y;
            if (MatchBall.mVel.Y > 0.0f) {
               MatchBall.mVel.Y = -MatchBall.mVel.Y;
            }
         }
      }

      /// <summary>
      /// Server or local rule checks each frame: the quarter timeout first, then goals, then walls
      /// indoors or line-outs outdoors. On stopped play the server sends set-piece info.
      /// </summary>
      public void CheckForOutOfPlay() {

         if (NetworkGame && !GameNet.IAmServer) {
            return;
         }

         // Example: with 180 s quarters and QuartersPlayed 1, the quarter ends once GameClockMS
         // passes 360000.
         if (QuartersPlayed < 4 && GameClockMS / 1000.0 > mQuarterLength * (QuartersPlayed + 1)) {
            EndQuarter();
            return;
         }

         int UpdatePenalty = CheckForGoal(false);
         if (UpdatePenalty > 0) {
            return;
         }

         // Indoors the walls keep the ball in, so no line-out rules apply.
         if (this.IndoorGame) {
            DoWallCollision();
            return;
         }

            // Line-out: after a shot the nearest side gets the throw; otherwise it goes to the
            // side that did not touch the ball last, and always to away in the drills. The ball is
            // dropped and the whistle blown.
            if (MatchBall.mPos.X < 0) {
               if (Game.GameMan.MatchBall.LastThrowWasAShot) {
                  SetGSFromOOBShot();
               } else if (MatchBall.LastTouchedBy.mHome) {
                  mSetPiece = eGameState.AwayThrow;
               } else {
                  mSetPiece = eGameState.HomeThrow;
                  if ( GameType == eGameTypes.PassingGame ||
                     GameType == eGameTypes.ShootingTraining ||
                     GameType == eGameTypes.TenShotGame) {
                        mSetPiece = eGameState.AwayThrow;
                  }
               }
               if (Game.GameMan.MatchBall.mHeldBy != null) {
                  Game.GameMan.MatchBall.mHeldBy.DropBall();
               }
               Game.GameMan.MatchBall.mHeldBy = null;
               // Throw spot is 1.5 inside the line. Side-line outs wait 500 ms in
               // DelayBeforeSetPiece, end-line outs 1000 ms.
               mSetPiecePosn.X = 1.5f;
               mSetPiecePosn.Y = MatchBall.mPos.Y;
               GameStateChangeTimer = 500;
               ChooseNewSetPieceController();
               GameState = eGameState.DelayBeforeSetPiece;
               MatchBall.mState = Ball.BallStates.BallStateNormal;

               if (Game.AudioEnabled) {
                  WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                  WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
                  WhistleCue.Play();
               }

               SetUpDodgePlay( false );
               ReSetShotClock();
            } else if (MatchBall.mPos.X > Game.PitchRend.WorldDims.X) {

               if (Game.GameMan.IndoorGame) {
                  MatchBall.mPos.X = Game.PitchRend.WorldDims.X;
                  if (MatchBall.mVel.X > 0.0f) {
                     MatchBall.mVel.X = -MatchBall.mVel.X;
                  }
               } else {
                  if (Game.GameMan.MatchBall.LastThrowWasAShot) {
                     SetGSFromOOBShot();
                  } else if (MatchBall.LastTouchedBy.mHome) {
                     mSetPiece = eGameState.AwayThrow;
                  } else {
                     mSetPiece = eGameState.HomeThrow;
                     if ( GameType == eGameTypes.PassingGame ||
                        GameType == eGameTypes.ShootingTraining ||
                        GameType == eGameTypes.TenShotGame) {
                           mSetPiece = eGameState.AwayThrow;
                     }
                  }

                  if (Game.AudioEnabled) {
                     WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                     WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
                     WhistleCue.Play();
                  }
                  if (Game.GameMan.MatchBall.mHeldBy != null) {
                     Game.GameMan.MatchBall.mHeldBy.DropBall();
                  }
                  Game.GameMan.MatchBall.mHeldBy = null;
                  mSetPiecePosn.X = Game.PitchRend.WorldDims.X - 1.5f;
                  mSetPiecePosn.Y = MatchBall.mPos.Y;
                  ChooseNewSetPieceController();
                  GameStateChangeTimer = 500;
                  GameState = eGameState.DelayBeforeSetPiece;
                  MatchBall.mState = Ball.BallStates.BallStateNormal;
                  SetUpDodgePlay( false );
                  ReSetShotClock();
               }
            } else if (MatchBall.mPos.Y < 0) {

               if (Game.GameMan.IndoorGame) {
                  MatchBall.mPos.Y = 0.0f;
                  if (MatchBall.mVel.Y < 0.0f) {
                     MatchBall.mVel.Y = -MatchBall.mVel.Y;
                  }
               } else {

                  MatchBall.mState = Ball.BallStates.BallStateNormal;
                  mSetPiecePosn.X = MatchBall.mPos.X;
                  mSetPiecePosn.Y = 1.5f;
                  // In the ten-shot game a ball over the end line just goes back to away player 0
                  // and play continues.
                  if (GameType == eGameTypes.TenShotGame) {
                     GameState = eGameState.InPlay;
                     if (MatchBall.mHeldBy == null) {
                        MatchBall.mHeldBy = AwayTeam.mPlayers[0];
                        MatchBall.mState = Ball.BallStates.BallStateHeld;
                     }
                     return;
                  }

                  if (Game.GameMan.MatchBall.LastThrowWasAShot) {
                     SetGSFromOOBShot();
                  } else if (MatchBall.LastTouchedBy.mHome) {
                     mSetPiece = eGameState.AwayThrow;
                  } else {
                     mSetPiece = eGameState.HomeThrow;
                     if ( GameType == eGameTypes.PassingGame ||
                        GameType == eGameTypes.ShootingTraining ||
                        GameType == eGameTypes.TenShotGame) {
                           mSetPiece = eGameState.AwayThrow;
                     }
                  }
                  if (Game.GameMan.MatchBall.mHeldBy != null) {
                     Game.GameMan.MatchBall.mHeldBy.DropBall();
                  }
                  Game.GameMan.MatchBall.mHeldBy = null;
                  // End-line outs wait 1000 ms, twice the side-line delay.
                  GameStateChangeTimer = 1000;
                  GameState = eGameState.DelayBeforeSetPiece;
                  ChooseNewSetPieceController();

                  if (Game.AudioEnabled) {
                     WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                     WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
                     WhistleCue.Play();
                  }

                  SetUpDodgePlay( false );
                  ReSetShotClock();
               }
            } else if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y) {

               if (Game.GameMan.IndoorGame) {
                  MatchBall.mPos.Y = Game.PitchRend.WorldDims.Y;
                  if (MatchBall.mVel.Y > 0.0f) {
                     MatchBall.mVel.Y = -MatchBall.mVel.Y;
                  }
               } else {

                  MatchBall.mState = Ball.BallStates.BallStateNormal;
                  mSetPiecePosn.X = MatchBall.mPos.X;
                  mSetPiecePosn.Y = Game.PitchRend.WorldDims.Y - 1.5f;
                  if (GameType == eGameTypes.TenShotGame) {
                     GameState = eGameState.InPlay;
                     if (MatchBall.mHeldBy == null) {
                        MatchBall.mHeldBy = AwayTeam.mPlayers[0];
                        MatchBall.mState = Ball.BallStates.BallStateHeld;
                     }
                     return;
                  }

                  if (Game.GameMan.MatchBall.LastThrowWasAShot) {
                     SetGSFromOOBShot();
                  } else if (MatchBall.LastTouchedBy.mHome) {
                     mSetPiece = eGameState.AwayThrow;
                  } else {
                     mSetPiece = eGameState.HomeThrow;
                     if ( GameType == eGameTypes.PassingGame ||
                        GameType == eGameTypes.ShootingTraining ||
                        GameType == eGameTypes.TenShotGame) {
                           mSetPiece = eGameState.AwayThrow;
                     }
                  }
                  if (Game.GameMan.MatchBall.mHeldBy != null) {
                     Game.GameMan.MatchBall.mHeldBy.DropBall();
                  }
                  Game.GameMan.MatchBall.mHeldBy = null;
                  GameStateChangeTimer = 1000;
                  GameState = eGameState.DelayBeforeSetPiece;
                  ChooseNewSetPieceController();

                  if (Game.AudioEnabled) {
                     WhistleCue = Game.GameSoundBank.GetCue("Whistle");
                     WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
                     WhistleCue.Play();
                  }
                  SetUpDodgePlay( false );
                  ReSetShotClock();
               }
            }

         // Any stop in play (goal, line-out or quarter end) is sent to clients.
         if (GameState != eGameState.InPlay) {
            if (NetworkGame && GameNet.IAmServer) {
               GameNet.SendSetPieceInfo(true);
            }
         }
      }


      /// <summary>
      /// Inside the pitch rectangle, edges included. The ref overload below does the same without
      /// copying the vector.
      /// </summary>
      public bool IsInPlay( Vector3 Pos ) {

         if (Pos.X < 0 || Pos.X > Game.PitchRend.WorldDims.X) {
            return false;
         } else if (Pos.Y < 0 || Pos.Y > Game.PitchRend.WorldDims.Y) {
            return false;
         } else {
            return true;
         }
      }
      public bool IsInPlay( ref Vector3 Pos ) {

         if (Pos.X < 0 || Pos.X > Game.PitchRend.WorldDims.X) {
            return false;
         } else if (Pos.Y < 0 || Pos.Y > Game.PitchRend.WorldDims.Y) {
            return false;
         } else {
            return true;
         }
      }
      /// <summary>
      /// Box at the high end (TopHalf) or the low end: within 16.5 of the end line and within 16.5
      /// + 3.66 of the centre in X.
      /// </summary>
      public bool IsInBox( Vector3 Pos, bool TopHalf ) {
         const float CrossBarHalfWidth = 3.66f;

         if (TopHalf) {
            if (Pos.Y > Game.PitchRend.WorldDims.Y - 16.5f &&
               Pos.X > Game.PitchRend.WorldDims.X * 0.5f - 16.5f - CrossBarHalfWidth &&
               Pos.X < Game.PitchRend.WorldDims.X * 0.5f + 16.5f + CrossBarHalfWidth) {
                  return true;
            }
         } else {
            if (Pos.Y < 16.5f &&
               Pos.X > Game.PitchRend.WorldDims.X * 0.5f - 16.5f - CrossBarHalfWidth &&
               Pos.X < Game.PitchRend.WorldDims.X * 0.5f + 16.5f + CrossBarHalfWidth) {
                  return true;
            }
         }
         return false;
      }

      public bool IsInBox(ref Vector3 Pos, bool TopHalf) {
         const float CrossBarHalfWidth = 3.66f;

         if (TopHalf) {
            if (Pos.Y > Game.PitchRend.WorldDims.Y - 16.5f &&
               Pos.X > Game.PitchRend.WorldDims.X * 0.5f - 16.5f - CrossBarHalfWidth &&
               Pos.X < Game.PitchRend.WorldDims.X * 0.5f + 16.5f + CrossBarHalfWidth) {
                  return true;
            }
         } else {
            if (Pos.Y < 16.5f &&
               Pos.X > Game.PitchRend.WorldDims.X * 0.5f - 16.5f - CrossBarHalfWidth &&
               Pos.X < Game.PitchRend.WorldDims.X * 0.5f + 16.5f + CrossBarHalfWidth) {
                  return true;
            }
         }
         return false;
      }

      /// <summary>
      /// On Easy a human-controlled fouler never gets a straight red.
      /// </summary>
      private bool CanIGiveAStraightRed(Player Fouler) {
         if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy && Fouler.mPlayerControlled != -1) {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Referee strictness for this foul. The base severity is lowered by the home bias for a home
      /// fouler and raised by it for an away one, with +0.2 when the fouled player is a goalkeeper
      /// and −0.1 for a human fouler on Easy. Example: severity 0.5, bias 0.05, an away human on
      /// Easy fouling a goalkeeper gives 0.5 + 0.05 − 0.1 + 0.2 = 0.65.
      /// </summary>
      private float GetRefSeverity( Player Fouler, Player Fouled ) {
         float extra = 0.0f;

         if (Fouled.mRole == Formation.ePlayerRoles.GoalKeeper) {
            //easier to pick a ball off a sitting target
            extra += 0.2f;
         }

         if (Game.GameMan.DifficultyLevel == Settings.Difficulty.eEasy && Fouler.mPlayerControlled != -1) {
            if (Fouler.mHome) {
               return mOfficials.mRefSeverity - mOfficials.mRefHomeBias - 0.1f + extra;
            } else {
               return mOfficials.mRefSeverity + mOfficials.mRefHomeBias - 0.1f + extra;
            }
         }

         if (Fouler.mHome) {
            return mOfficials.mRefSeverity - mOfficials.mRefHomeBias + extra;
         } else {
            return mOfficials.mRefSeverity + mOfficials.mRefHomeBias + extra;
         }
      }

      public Vector3 GetPosOutsideBox(bool topend, ref Vector3 OffencePos) {
         Vector3 SubPos = new Vector3( 0, 0, 0 );
         float OppOurX = OffencePos.X - Game.PitchRend.WorldDims.X * 0.5f;
         float mOppOurX = Math.Abs( OppOurX );
         float OppOurY = 0.0f;
         if (topend) {
            OppOurY = OffencePos.Y - (Game.PitchRend.WorldDims.Y - 13.716f);

            // High end: in front means OppOurY is below −|OppOurX|.
            if ((OppOurY < 0) && (OppOurY < -mOppOurX)) {
               SubPos.X = OffencePos.X;
               SubPos.Y = Game.PitchRend.WorldDims.Y - 32.003998f;
            } else if (OppOurX < 0) {
               //Move to left sideline
               SubPos.X = 9.144f;
               SubPos.Y = OffencePos.Y;
            } else {
               //Move to right sideline
               SubPos.X = Game.PitchRend.WorldDims.X - 9.144f;
               SubPos.Y = OffencePos.Y;
            }
         } else {
            OppOurY = OffencePos.Y - 13.716f;

            // Example at the low end: (W/2 + 3, 20) gives OppOurY 6.284 > 3, so (W/2 + 3, 32.004);
            // (W/2 + 10, 20) gives (W − 9.144, 20).
            if ((OppOurY > 0) && (OppOurY > mOppOurX)) {
               SubPos.X = OffencePos.X;
               SubPos.Y = 32.003998f;
            } else if (OppOurX < 0) {
               //Move to left sideline
               SubPos.X = 9.144f;
               SubPos.Y = OffencePos.Y;
            } else {
               //Move to right sideline
               SubPos.X = Game.PitchRend.WorldDims.X - 9.144f;
               SubPos.Y = OffencePos.Y;
            }
         }

         return SubPos;
      }

      public int NumPadsConnected() {
         int NumConnected = 0;
         for (int i = 0; i < Game.CurrentPadState.Length; i++) {
            if (Game.CurrentPadState[ i ].IsConnected) {
               NumConnected++;
            }
         }

         return NumConnected;
      }

      /// <summary>
      /// Zeroes both motors on every pad index CurrentPadState covers.
      /// </summary>
      public void StopRumble() {
         for (int i = 0; i < Game.CurrentPadState.Length; i++) {
            GamePad.SetVibration( (PlayerIndex)i, 0.0f, 0.0f );
         }
      }

      /// <summary>
      /// Callback run once at a fade's darkest point.
      /// </summary>
      public delegate void FadedOutFunc();
      /// <summary>
      /// Milliseconds left in the current fade; zero or below means no fade is running.
      /// </summary>
      public float fadetimer = 0.0f;
      private float darkestpoint = 0.0f;
      private FadedOutFunc mFadeFunc;
      /// <summary>
      /// Starts a fade that darkens and clears over FadeTime ms, with FnToCall run at the midpoint.
      /// </summary>
      public void TriggerFade( float FadeTime, FadedOutFunc FnToCall ) {


         if (fadetimer > 0.0f) { //Already in process
            return;
         }
         fadetimer = FadeTime;
         darkestpoint = FadeTime * 0.5f;
         mFadeFunc = FnToCall;
      }

      /// <summary>
      /// The callback runs in the frame where the timer crosses the midpoint, so it fires once per
      /// fade.
      /// </summary>
      private void UpdateFade() {
         if (fadetimer > 0.0f) {
            float OldTimer = fadetimer;
            fadetimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
            if (fadetimer <= darkestpoint && OldTimer > darkestpoint) {
               if (mFadeFunc != null) {
                  mFadeFunc.Invoke();
               }
            }
         }
      }

      /// <summary>
      /// Draws the fade as a dark grey full-screen quad, and the music info while the current menu
      /// screen is hidden.
      /// </summary>
      public void RenderFade() {

         if (Game.MenuMan.CurrentScreen.IsHidden) {
            Game.MenuMan.CurrentScreen.RenderMusicInfo();
         }

         if (fadetimer > 0.0f) {

            float Alpha = 1.0f;
            if (fadetimer < darkestpoint) {
               Alpha = fadetimer / darkestpoint;
            } else {
               Alpha = 1.0f - (fadetimer - darkestpoint) / darkestpoint;
            }
            // Alpha rises from 0 to 1 toward the midpoint and falls back, then is scaled by 1.3
            // and capped at 1. The screen is fully dark around the midpoint: in a 2500 ms fade,
            // from about 1538 ms left down to 962 ms.
            Alpha *= 1.3f;

            if (Alpha > 1.0f) {
               Alpha = 1.0f;
            }

            Game.MenuMan.FontSpriteBatch.Begin( SpriteBlendMode.AlphaBlend,
               SpriteSortMode.Deferred, SaveStateMode.None );
            Rectangle ScreenRect = new Rectangle( 0, 0,
               (int)Game.MenuMan.GetRenderWidth(), (int)Game.MenuMan.GetRenderHeight() );
            Game.MenuMan.FontSpriteBatch.Draw( Game.MenuMan.mWhite, ScreenRect, null,
               new Color( 64, 64, 64, (byte)(Alpha * 255.0f) ),
               0.0f, new Vector2( 0.0f, 0.0f ),
               SpriteEffects.FlipVertically, 0.0f );

            Game.MenuMan.FontSpriteBatch.End();
         }
      }

      /// <summary>
      /// Training modes: CanIPlayCommentary refuses all commentary, and end swaps show no stat
      /// overlay.
      /// </summary>
      public bool IsTrainingMatch() {
         if (GameType == eGameTypes.PassingGame ||
            GameType == eGameTypes.OneOnOneTraining ||
            GameType == eGameTypes.ShootingTraining ||
            GameType == eGameTypes.DodgeFromX ||
            GameType == eGameTypes.TenShotGame) {
               return true;
         }
         return false;
      }

      public void ReSetShotClock() {
         if (Game.GameMan.IndoorGame) {
            Game.GameMan.ShotClock = 30.0;
         } else {
            Game.GameMan.ShotClock = 60.0;
         }
      }

      /// <summary>
      /// The previous state is copied before the new read, so each slot can compare this frame with
      /// the last one; network games read local pads through GameNet instead.
      /// </summary>
      private void UpdateControllers() {
         foreach (ControllerInfo Cont in Controllers) {
            Cont.LastPadState.CopyFrom( Cont.PadState );
         }

         if (NetworkGame) {
            Game.GameMan.GameNet.UpdateLocalControllers();
         } else {
            for (int i = 0; i < Game.CurrentPadState.Length; i++) {
               Controllers[i].PadState.UpdateStateFromPad( Game.CurrentPadState[ i ] );
            }
         }
      }

      /// <summary>
      /// Seconds since commentary last played; held at 0 while a cue is playing.
      /// </summary>
      private float TimeSinceLastCommentary = 20.0f;
      /// <summary>
      /// Seconds the ball has been loose after the face-off pickup. It is set to −10 after the
      /// loose-ball line, so it must count back up before that line can play again.
      /// </summary>
      private float TimeOfLooseGroundBall = 0.0f;
      private void UpdateCommentary() {

         if (Game.GameMan.CommentaryCue != null && Game.GameMan.CommentaryCue.IsPlaying) {
            TimeSinceLastCommentary = 0.0f;
         } else {
            TimeSinceLastCommentary += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
         }

         // && binds tighter than ||: counting continues while the ball is loose in play, or at any
         // time while the value is still negative from the cooldown.
         if (this.PostFaceOffPickUp && Game.GameMan.GameState == eGameState.InPlay &&
               Game.GameMan.MatchBall.mHeldBy == null || TimeOfLooseGroundBall < 0.0f) {
            TimeOfLooseGroundBall += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
         } else {
            TimeOfLooseGroundBall = 0.0f;
         }

         //Do minute left commentary
         if (GameState == eGameState.InPlay && CanIPlayCommentary( 0.3f )) {

            if (TimeOfLooseGroundBall > 1.5f) {
               Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "LooseGroundBall" );
               Game.GameMan.CommentaryCue.Play();
               TimeOfLooseGroundBall = -10.0f;
            } else {

               // Time is scaled to a 15-minute quarter: TicksPerMillisecond × ms / 60000 gives
               // scaled minutes left. Mins2 is the time left now and Mins the time left a frame
               // ago, so their whole minutes differ only when a mark was crossed this frame.
               // OldTicks, the current value, picks the line. Example: 180 s quarters give a
               // factor of 5, and 30000 ms left is 2.5 scaled minutes, so 2.
               float TicksPerMillisecond = ( 15 * 60 ) / Game.GameMan.mQuarterLength;
               double Mins = ( Game.GameMan.mQuarterLength * 1000 - ( Game.GameMan.GameClockMS - Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds ) );
               Mins += Game.GameMan.QuartersPlayed * Game.GameMan.mQuarterLength * 1000.0f;
               if (Mins < 0) {
                  Mins = 0;
               }
               double Mins2 = Game.GameMan.mQuarterLength * 1000 - Game.GameMan.GameClockMS;
               Mins2 += Game.GameMan.QuartersPlayed * Game.GameMan.mQuarterLength * 1000.0f;
               if (Mins2 < 0) {
                  Mins2 = 0;
               }

               int OldTicks = (int)(( Mins2 * TicksPerMillisecond ) / 60000.0f);
               int NewTicks = (int)(( Mins * TicksPerMillisecond ) / 60000.0f);
               if (OldTicks != NewTicks) {
                  // OldTicks 0 means under a scaled minute left, and 13 means the first scaled
                  // minute of the quarter has just passed.
                  switch (QuartersPlayed) {
                     case 0:
                        if (OldTicks == 0) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "1MinLeftQ1" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 1) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "2MinsLeftQ1" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        break;
                     case 1:
                        if (OldTicks == 13) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "1MinIntoQ2" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 0) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "1MinLeftQ2" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 1) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "2MinsLeftQ3" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 9) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "10MinsLeftQ2" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        break;
                     case 2:
                        if (OldTicks == 13) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "1MinIntoQ3" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 0) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "1MinLeftQ3" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 1) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "2MinsLeftQ3" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 4) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "5MinLeftQ3" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        break;
                     case 3:
                        if (OldTicks == 13) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "1MinIntoQ4" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 0) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "1MinLeftQ4" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 1) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "2MinsLeftQ4" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        if (OldTicks == 4) {
                           Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "5MinLeftQ4" );
                           Game.GameMan.CommentaryCue.Play();
                        }
                        break;
                  }
               } else {
                  // No minute mark this frame: a filler line after 60 s without commentary.
                  if (TimeSinceLastCommentary > 60.0f) {
                     Game.GameMan.CommentaryCue = Game.CommentarySoundBank.GetCue( "Waffle" );
                     Game.GameMan.CommentaryCue.Play();
                  }
               }
            }
         }
      }

      /// <summary>
      /// Client-side face-off poses for players in the clamp clip. While the prompt is off, the
      /// clip restarts once it has blended out. While the prompt shows, it restarts within 0.1 s of
      /// its end, so the pose holds either way.
      /// </summary>
      private void UpdateClientFaceOffTakers() {

         foreach (Player i in HomeTeam.mPlayers) {
            if (i.mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp]) {
               //The player is in a face off pose
               if (!Game.OSDRend.mDisplayFaceOffPrompt) {
                  if (i.mAnimationPlayer.BlendOutFactor <= 0.0f) {
                     i.mAnimationPlayer.StartClip( Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp], true, false );
                  }
               } else {
                  if (i.mAnimationPlayer.current.TimeValue.TotalSeconds >
                     i.mAnimationPlayer.CurrentClip.Duration.TotalSeconds - 0.1f) {
                     i.mAnimationPlayer.StartClip( Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp], true, false );
                  }
               }
            }
         }
         foreach (Player i in AwayTeam.mPlayers) {
            if (i.mAnimationPlayer.CurrentClip == Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp]) {
               //The player is in a face off pose
               if (!Game.OSDRend.mDisplayFaceOffPrompt) {
                  if (i.mAnimationPlayer.BlendOutFactor <= 0.0f) {
                     i.mAnimationPlayer.StartClip( Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp], true, false );
                  }
               } else {
                  if (i.mAnimationPlayer.current.TimeValue.TotalSeconds >
                     i.mAnimationPlayer.CurrentClip.Duration.TotalSeconds - 0.1f) {
                     i.mAnimationPlayer.StartClip( Game.PlayerRend.Anims[(int)PlayerRenderer.PlayerAnimations.eFaceOffClamp], true, false );
                  }
               }
            }
         }
      }

      /// <summary>
      /// Per-frame driver. Physics runs before the team and ball updates, the set-piece timer
      /// before the rule checks, and net collisions adjust the ball before the goal and line checks
      /// read it.
      /// </summary>
      public void Update() {

         // Until the first loader finishes only the crowd runs; PostLoadInit then runs exactly
         // once.
         if (!PostLoadInited) {
            if (LoadingCompleted) {
               PostLoadInit();
               PostLoadInited = true;
            } else {
               mCrowd.Update();
               return;
            }
         }

         mCrowd.Update();

         Game.OSDRend.Update();
         UpdateControllers();

         // Clients animate players, keep face-off poses, run the fade and the face-off countdown,
         // then return before the simulation block.
         if (NetworkGame) {
            GameNet.UpdateNetworkGame();
            if (!GameNet.IAmServer) {
               HomeTeam.UpdateAnimPlayers();
               AwayTeam.UpdateAnimPlayers();
               UpdateClientFaceOffTakers();

               HomeTeam.UpdateBench();
               AwayTeam.UpdateBench();

               UpdateFade();

               if (!HomeTeam.WeHaveTheBall()) {
                  HomeTeam.CurrPassTarget = null;
               }
               if (!AwayTeam.WeHaveTheBall()) {
                  AwayTeam.CurrPassTarget = null;
               }

               if (MatchBall.mHeldBy != null) {
                  if ((MatchBall.mHeldBy.Actions & (int)Player.ActionBits.eChargePass)>0) {
                     MatchBall.mHeldBy.LineUpPass();
                  }
               }

               // When the countdown reaches zero the face-off prompt appears and the officials
               // record the face-off time.
               if (GameNet.NetworkFaceOffTimer > 0.0f) {

                  GameNet.NetworkFaceOffTimer -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                  //Do anims and stuff
                  if (GameNet.NetworkFaceOffTimer <= 0.0f) {
                     //Trigger FaceOff
                     Game.OSDRend.mDisplayFaceOffPrompt = true;
                     mOfficials.WhistledForFaceOff = true;
                     mOfficials.FaceOffMS = GameClockMS;
                  }
               }

               return;
            }
         }

         // Local play pauses while a menu screen is visible, with rumble stopped.
         if (!Game.MenuMan.CurrentScreen.IsHidden && !NetworkGame) {

            if (Game.GameSettings.RumbleOn) { 
               StopRumble();
            }

            return;
         }

         UpdateFade();

         if (GameActive && !ReplayActive && !NetworkErrorDelay) {


            mWorld.ClearPenetratedFlags();

            UpdateCommentary();

            TimeSpan ElapsedTime = Game.CurrentGameTime.ElapsedGameTime;
            // Frame time is split over the substeps and capped at 0.01 s each. At 60 fps each step
            // is about 0.0056 s; at 20 fps 0.0167 is capped to 0.01, so the simulation then runs
            // slower than real time.
            float Time = ( (float)ElapsedTime.TotalSeconds ) / (float)NumPhysicsUpdatesPerFrame;

            if (Time > 0.01f) {
               Time = 0.01f;
            }

            // Positions before physics, used for mPlayerVelDelta after the team updates.
            foreach (Player i in HomeTeam.mPlayers) {
               i.mPlayerLastPos = i.GetPos();
            }
            foreach (Player i in AwayTeam.mPlayers) {
               i.mPlayerLastPos = i.GetPos();
            }

            // Forces are set before every substep, and a NaN in any player's position or velocity
            // throws at once.
            for (int iter = 0; iter < NumPhysicsUpdatesPerFrame; iter++) {
               foreach (Player i in HomeTeam.mPlayers) {
                  i.SetPhysForce();
               }
               foreach (Player i in AwayTeam.mPlayers) {
                  i.SetPhysForce();
               }
               mWorld.update( Time );

               foreach (Player i in HomeTeam.mPlayers) {
                  if (Single.IsNaN(i.mPhysBody.DerivedPosition.X)) {
                     throw new System.InvalidProgramException("Nan in player phys update (pos)");
                  }
                  if (Single.IsNaN( i.mPhysBody.DerivedVelocity.X )) {
                     throw new System.InvalidProgramException( "Nan in player update (vel)" );
                  }
               }
               foreach (Player i in AwayTeam.mPlayers) {
                  if (Single.IsNaN( i.mPhysBody.DerivedPosition.X )) {
                     throw new System.InvalidProgramException( "Nan in player phys update (pos)" );
                  }
                  if (Single.IsNaN( i.mPhysBody.DerivedVelocity.X )) {
                     throw new System.InvalidProgramException( "Nan in player update (vel)" );
                  }
               }
            }

            if (GameState == eGameState.InPlay) {
               // The shot clock runs in play for indoor and pro games, outside the passing game,
               // once someone has held the ball. On expiry the side that last held it loses it to
               // an opposing throw after 1000 ms.
               if (IndoorGame || ProGame) {
                  if (Game.GameMan.GameType != eGameTypes.PassingGame &&
                     Game.GameMan.MatchBall.LastHeldBy != null) {
                     ShotClock -= Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;

                     if (ShotClock < 0) {
                        if (IndoorGame) {
                           ShotClock = 30.0;
                        } else {
                           ShotClock = 60.0;
                        }
                        if (Game.GameMan.MatchBall.LastHeldBy.mHome) {
                           mSetPiece = eGameState.AwayThrow;
                        } else {
                           mSetPiece = eGameState.HomeThrow;
                        }
                        if (Game.GameMan.MatchBall.mHeldBy != null) {
                           Game.GameMan.MatchBall.mHeldBy.DropBall();
                        }
                        Game.GameMan.MatchBall.mHeldBy = null;
                        GameStateChangeTimer = 1000;
                        GameState = eGameState.DelayBeforeSetPiece;
                        ChooseNewSetPieceController();

                        if (Game.AudioEnabled) {
                           WhistleCue = Game.GameSoundBank.GetCue( "Whistle" );
                           WhistleCue.Apply3D( Game.mAudioListener, Game.GameMan.mOfficials.mOfficials[0].mAudioEmitter );
                           WhistleCue.Play();
                        }
                        SetUpDodgePlay( false );
                     }
                  }
               }

               // The game clock and possession time run only in matches and one-on-one training.
               // Possession goes to the last toucher's side, and to the carrier's slot when a pad
               // controls the carrier.
               if (GameType != eGameTypes.PassingGame &&
                  GameType != eGameTypes.ShootingTraining &&
                  GameType != eGameTypes.DodgeFromX &&
                  GameType != eGameTypes.TenShotGame) {
                     GameClockMS += Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
                     if (this.MatchBall.LastTouchedBy != null) {
                        MatchBall.LastTouchedBy.mOurTeam.TeamStats.TimeOfPossesion += Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
                        if (MatchBall.mState == Ball.BallStates.BallStateHeld) {
                           if (MatchBall.mHeldBy.mPlayerControlled != -1) {
                              Controllers[MatchBall.mHeldBy.mPlayerControlled].ContStats.TimeOfPossesion += Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
                           }
                        }
                     }
               }
            } else if (GameState == eGameState.FaceOff) {
               if (mOfficials.CanITakeSetPiece( false )) {
                  GameClockMS += Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
               }
            }

            mOfficials.Update();
            HomeTeam.Update();
            AwayTeam.Update();

            // Average velocity over the whole frame, from the positions saved before physics.
            foreach (Player i in HomeTeam.mPlayers) {
               i.mPlayerVelDelta = (i.GetPos() - i.mPlayerLastPos) / (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }
            foreach (Player i in AwayTeam.mPlayers) {
               i.mPlayerVelDelta = (i.GetPos() - i.mPlayerLastPos) / (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }

            MatchBall.Update();

            if (GameType == eGameTypes.DodgeFromX) {
               UpdateDodgeGame();
            } else if (GameType == eGameTypes.PassingGame) {
               UpdatePassGame();
            } else if (GameType == eGameTypes.TenShotGame) {
               Update10ShotGame();
            }

            // Rumble is sent every frame and then decays: RumbleValue loses 2 per second and
            // RumbleLo 4, so a full 1.0 fades in 0.5 s and 0.25 s. In a network game slot i drives
            // the local pad of session gamer i.
            if (Game.GameSettings.RumbleOn) {
               for (int i = 0; i < Game.CurrentPadState.Length; i++) {

                  if (NetworkGame) {
                     if (GameNet.NetSession != null) {
                        lock (GameNet.NetSession) {
                           if (i < GameNet.NetSession.AllGamers.Count) {
                              if (GameNet.NetSession.AllGamers[i].IsLocal) {
                                 foreach (LocalNetworkGamer Loc in GameNet.NetSession.LocalGamers) {
                                    if (Loc.Gamertag == GameNet.NetSession.AllGamers[i].Gamertag) {
                                       GamePad.SetVibration( Loc.SignedInGamer.PlayerIndex, Math.Min( Controllers[i].RumbleLo, 1.0f ), Math.Min( Controllers[i].RumbleValue, 1.0f ) );
                                    }
                                 }
                              }
                           }
                        }
                     }
                  } else {
                     GamePad.SetVibration( (PlayerIndex)i, Math.Min( Controllers[i].RumbleLo, 1.0f ), Math.Min( Controllers[i].RumbleValue, 1.0f ) );
                  }

                  if (Controllers[i].RumbleValue > 0.0f) {
                     Controllers[i].RumbleValue -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 2.0f;
                     if (Controllers[i].RumbleValue < 0.0f) {
                        Controllers[i].RumbleValue = 0.0f;
                     }
                  }
                  if (Controllers[i].RumbleLo > 0.0f) {
                     Controllers[i].RumbleLo -= (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 4.0f;
                     if (Controllers[i].RumbleLo < 0.0f) {
                        Controllers[i].RumbleLo = 0.0f;
                     }
                  }
               }
            }

            // Expiry runs TimedGameStateChange once, then the timer is parked at 0.
            if (GameStateChangeTimer > 0) {
               GameStateChangeTimer -= (int)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds;
               if (GameStateChangeTimer <= 0) {
                  TimedGameStateChange();
                  GameStateChangeTimer = 0;
               }
            }

            // Up to five post and net passes a frame, repeated while something is hit, so a ball
            // deflected into a second surface is handled in the same frame.
            for (int i = 0; i < 5; i++) {
               if (CheckForNetCollision()) {
                  continue;
               }
               break;
            }

            switch (GameState) {
               case eGameState.InPlay:
                  CheckForOutOfPlay();
                  break;
               // The ball is pinned to the face-off spot; CheckForOutOfPlay still runs so the
               // clock can end the quarter.
               case eGameState.FaceOff:
                  if (Game.GameMan.MatchBall.mHeldBy != null) {
                      Game.GameMan.MatchBall.mHeldBy.DropBall();
                  }
                  MatchBall.mState = Ball.BallStates.BallStateNormal;
                  MatchBall.mPos.X = mSetPiecePosn.X;
                  MatchBall.mPos.Y = mSetPiecePosn.Y;
                  MatchBall.mPos.Z = 0.0f;
                  MatchBall.mPrevPos = MatchBall.mPos;
                  MatchBall.mVel = Vector3.Zero;
                  CheckForOutOfPlay();
                  break;
               case eGameState.DelayBeforeSetPiece:
                  break;
               case eGameState.HomeThrow:
                  break;
               case eGameState.AwayThrow:
                  break;
               case eGameState.HomeCelebration:
                  break;
               case eGameState.AwayCelebration:
                  break;
               case eGameState.FullTime:
                  break;
               // Remaining states (half time, set piece, start of game) also pin the ball, with
               // its spin cleared.
               default:
                  MatchBall.mPos.X = mSetPiecePosn.X;
                  MatchBall.mPos.Y = mSetPiecePosn.Y;
                  MatchBall.mPos.Z = 0.0f;
                  MatchBall.mPrevPos = MatchBall.mPos;
                  MatchBall.mVel = Vector3.Zero;
                  MatchBall.mAngVel = Vector3.Zero;
                  break;
            }

            // Runs in every state, after the rule checks.
            CheckForStadiumCollision();
         }

         // The server sends its update after the whole simulation step.
         if (GameActive && NetworkGame && GameNet.IAmServer) {
            GameNet.UpdateNetworkServer();
         }
      }

      /// <summary>
      /// Bounces the ball off the stands. Each limit is the pitch edge pushed out by that stand's
      /// adoffset(): 0 for low Y, 1 for high Y, 2 for high X, 3 for low X. Crossing one flips that
      /// velocity component and restores the previous coordinate.
      /// </summary>
      private void CheckForStadiumCollision() {
         
         PitchRenderer.StandDefinition[] StandDef = Game.PitchRend.StandDef;

         if (MatchBall.mPos.Y < -StandDef[0].adoffset()) {
            MatchBall.mVel.Y = -MatchBall.mVel.Y;
            MatchBall.mPos.Y = MatchBall.mPrevPos.Y;
         }
         if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y + StandDef[1].adoffset()) {
            MatchBall.mVel.Y = -MatchBall.mVel.Y;
            MatchBall.mPos.Y = MatchBall.mPrevPos.Y;
         }
         if (MatchBall.mPos.X > Game.PitchRend.WorldDims.X + StandDef[2].adoffset()) {
            MatchBall.mVel.X = -MatchBall.mVel.X;
            MatchBall.mPos.X = MatchBall.mPrevPos.X;
         }
         if (MatchBall.mPos.X < -StandDef[3].adoffset()) {
            MatchBall.mVel.X = -MatchBall.mVel.X;
            MatchBall.mPos.X = MatchBall.mPrevPos.X;
         }
      }

      /// <summary>
      /// Collides a loose ball with the four posts, then the side nets, back nets and roof of both
      /// goals, each treated as a plane crossed during this frame. Returns true when anything was
      /// hit.
      /// </summary>
      private bool CheckForNetCollision() {

         if (Game.GameMan.MatchBall.mState == Ball.BallStates.BallStateHeld)
            return false;

         int RetVal = 0;

         float CrossBarLen = 1.83f;
         if (Game.GameMan.IndoorGame) {
            CrossBarLen = 1.22f;
         }

         float PostRadius = 0.05f;
         // Posts stand on each goal line at the centre ± (CrossBarLen/2 + PostRadius/2); indoors
         // that is ± 0.635.
         Vector3 LeftPost = new Vector3( Game.PitchRend.WorldDims.X * 0.5f - CrossBarLen * 0.5f - PostRadius * 0.5f,
            Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset, 0.0f );
         Vector3 RightPost = new Vector3( Game.PitchRend.WorldDims.X * 0.5f + CrossBarLen * 0.5f + PostRadius * 0.5f,
            Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset, 0.0f );
         RetVal |= CheckForCollisionWithPost( LeftPost );
         RetVal |= CheckForCollisionWithPost( RightPost );
         LeftPost.Y = Game.PitchRend.GoalOffset;
         RightPost.Y = Game.PitchRend.GoalOffset;
         RetVal |= CheckForCollisionWithPost( LeftPost );
         RetVal |= CheckForCollisionWithPost( RightPost );

         Vector3 CrossBarL = new Vector3( Game.PitchRend.WorldDims.X * 0.5f - CrossBarLen * 0.5f,
           Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset, CrossBarLen );
         RetVal |= CheckForCollisionWithBar( CrossBarL );
         CrossBarL.Y = Game.PitchRend.GoalOffset;
         RetVal |= CheckForCollisionWithBar( CrossBarL );

         // temp keeps the posts' result so a net-only hit can be told apart later.
         int temp = RetVal;

         if (RetVal > 0) {
            MatchBall.LastThrownByControllerIndex = -1;
            PostCue = Game.GameSoundBank.GetCue( "HitPost" );

            // NearMiss gets true for a hit at the end HomeTeam attacks (the high end when it
            // shoots up) and false at the other end; it is only called while in play.
            if (HomeTeam.mShootingUp) {
               if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f) {
                  if (Game.GameMan.GameState == eGameState.InPlay) {
                     mCrowd.NearMiss(true);
                  }
                  PostCue.Apply3D( Game.mAudioListener, mGoalAudioEmitters[ 1 ] );
               } else {
                  if (Game.GameMan.GameState == eGameState.InPlay) {
                     mCrowd.NearMiss(false);
                  }
                  PostCue.Apply3D( Game.mAudioListener, mGoalAudioEmitters[ 0 ] );
               }
            } else {
               if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f) {
                  PostCue.Apply3D( Game.mAudioListener, mGoalAudioEmitters[ 1 ] );
                  if (Game.GameMan.GameState == eGameState.InPlay) {
                     mCrowd.NearMiss(false);
                  }
               } else {
                  PostCue.Apply3D( Game.mAudioListener, mGoalAudioEmitters[ 0 ] );
                  if (Game.GameMan.GameState == eGameState.InPlay) {
                     mCrowd.NearMiss(true);
                  }
               }
            }
            if (Game.AudioEnabled) {
               PostCue.Play();
            }
         }

         {
            // Side nets: the planes X = (W ∓ CrossBarLen)/2 within the 0.48-deep strip behind each
            // goal line, below crossbar height.
            float CheckPos = ( Game.PitchRend.WorldDims.X - CrossBarLen ) * 0.5f;
            Vector3 Dif, HitPos;
            float t;
            if ( (MatchBall.mPrevPos.X < CheckPos && MatchBall.mPos.X>CheckPos) ||
               (MatchBall.mPrevPos.X > CheckPos && MatchBall.mPos.X < CheckPos) ) {
               Dif = MatchBall.mPos - MatchBall.mPrevPos;
               t = Math.Abs((CheckPos - MatchBall.mPrevPos.X) / Dif.X);

               HitPos = MatchBall.mPrevPos + t * Dif;

               if (HitPos.Z < CrossBarLen) {
                  if (HitPos.Y < Game.PitchRend.GoalOffset && HitPos.Y > Game.PitchRend.GoalOffset - 0.48f ||
                     HitPos.Y > Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset && HitPos.Y < Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset + 0.48f) {
                     // The ball keeps 30% of its speed through the net, reversed, and the rest of
                     // the frame is replayed from the hit point.
                     MatchBall.mVel.X = -0.3f * MatchBall.mVel.X;
                     MatchBall.mPos.X = HitPos.X + (1.0f - t) * MatchBall.mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                     MatchBall.mPos.Y = HitPos.Y + (1.0f - t) * MatchBall.mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                     RetVal = 1;
                  }
               }
            }
         }
         {
            float CheckPos = ( Game.PitchRend.WorldDims.X + CrossBarLen ) * 0.5f;
            Vector3 Dif, HitPos;
            float t;
            if ( (MatchBall.mPrevPos.X < CheckPos && MatchBall.mPos.X>CheckPos) ||
               (MatchBall.mPrevPos.X > CheckPos && MatchBall.mPos.X < CheckPos) ) {
                     Dif = MatchBall.mPos - MatchBall.mPrevPos;
                     t = Math.Abs((CheckPos - MatchBall.mPrevPos.X) / Dif.X);

                     HitPos = MatchBall.mPrevPos + t * Dif;

                     if (HitPos.Z < CrossBarLen) {
                        if (HitPos.Y < Game.PitchRend.GoalOffset && HitPos.Y > Game.PitchRend.GoalOffset - 0.48f ||
                           HitPos.Y > Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset && HitPos.Y < Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset + 0.48f) {
                           MatchBall.mVel.X = -0.3f * MatchBall.mVel.X;
                           MatchBall.mPos.X = HitPos.X + (1.0f - t) * MatchBall.mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                           MatchBall.mPos.Y = HitPos.Y + (1.0f - t) * MatchBall.mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                           RetVal = 1;
                        }
                     }

            }
         }

         {
            // Back nets: planes 0.48 behind each goal line, between the posts and below the
            // crossbar.
            float CheckPos = Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset + 0.48f;
            Vector3 Dif, HitPos;
            float t;
            if ( (MatchBall.mPrevPos.Y < CheckPos && MatchBall.mPos.Y>CheckPos) ||
               (MatchBall.mPrevPos.Y > CheckPos && MatchBall.mPos.Y < CheckPos) ) {
               Dif = MatchBall.mPos - MatchBall.mPrevPos;
               t = Math.Abs((CheckPos - MatchBall.mPrevPos.Y) / Dif.Y);

               HitPos = MatchBall.mPrevPos + t * Dif;

               if (HitPos.Z < CrossBarLen) {
                  if (HitPos.X < ( Game.PitchRend.WorldDims.X + CrossBarLen ) * 0.5f &&
                     HitPos.X > ( Game.PitchRend.WorldDims.X - CrossBarLen ) * 0.5f) {
                     MatchBall.mVel.Y = -0.3f * MatchBall.mVel.Y;
                     MatchBall.mPos.X = HitPos.X + (1.0f - t) * MatchBall.mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                     MatchBall.mPos.Y = HitPos.Y + (1.0f - t) * MatchBall.mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                     RetVal = 1;
                  }
               }
            }
         }
         {
            float CheckPos = Game.PitchRend.GoalOffset - 0.48f;
            Vector3 Dif, HitPos;
            float t;
            if ( (MatchBall.mPrevPos.Y < CheckPos && MatchBall.mPos.Y>CheckPos) ||
               (MatchBall.mPrevPos.Y > CheckPos && MatchBall.mPos.Y < CheckPos) ) {
               Dif = MatchBall.mPos - MatchBall.mPrevPos;
               t = Math.Abs((CheckPos - MatchBall.mPrevPos.Y) / Dif.Y);

               HitPos = MatchBall.mPrevPos + t * Dif;

               if (HitPos.Z < CrossBarLen) {
                  if (HitPos.X < ( Game.PitchRend.WorldDims.X + CrossBarLen ) * 0.5f &&
                     HitPos.X > ( Game.PitchRend.WorldDims.X - CrossBarLen ) * 0.5f) {
                     MatchBall.mVel.Y = -0.3f * MatchBall.mVel.Y;
                     MatchBall.mPos.X = HitPos.X + (1.0f - t) * MatchBall.mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                     MatchBall.mPos.Y = HitPos.Y + (1.0f - t) * MatchBall.mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                     RetVal = 1;
                  }
               }
            }
         }

         {
            // Roof: the plane Z = CrossBarLen over both net areas; its Z speed is reversed and cut
            // to 30%.
            float CheckPos = CrossBarLen;
            Vector3 Dif, HitPos;
            float t;
            if ( (MatchBall.mPrevPos.Z < CheckPos && MatchBall.mPos.Z>CheckPos) ||
               (MatchBall.mPrevPos.Z > CheckPos && MatchBall.mPos.Z < CheckPos) ) {
                  Dif = MatchBall.mPos - MatchBall.mPrevPos;
                  t = Math.Abs((CheckPos - MatchBall.mPrevPos.Z) / Dif.Z);

                  HitPos = MatchBall.mPrevPos + t * Dif;

                     if (HitPos.Y > Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset &&
                        HitPos.Y < Game.PitchRend.WorldDims.Y - Game.PitchRend.GoalOffset + 0.48f ||
                        HitPos.Y > Game.PitchRend.GoalOffset - 0.48f &&
                        HitPos.Y < Game.PitchRend.GoalOffset) {
                        if (HitPos.X < ( Game.PitchRend.WorldDims.X + CrossBarLen ) * 0.5f &&
                           HitPos.X > ( Game.PitchRend.WorldDims.X - CrossBarLen ) * 0.5f) {
                           MatchBall.mVel.Z = -0.3f * MatchBall.mVel.Z;
                           MatchBall.mPos.X = HitPos.X + (1.0f - t) * MatchBall.mVel.X * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                           MatchBall.mPos.Y = HitPos.Y + (1.0f - t) * MatchBall.mVel.Y * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                           MatchBall.mPos.Z = HitPos.Z + (1.0f - t) * MatchBall.mVel.Z * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                           RetVal = 1;
                     }
                  }
            }
         }
         
         // A net hit without a post hit also slows the ball to 10% and plays the net sound at that
         // end's emitter.
         if (RetVal > 0) {
            if (temp == 0) {
               MatchBall.mVel *= 0.1f;
               NetCue = Game.GameSoundBank.GetCue( "HitNet" );

               if (MatchBall.mPos.Y > Game.PitchRend.WorldDims.Y * 0.5f) {
                  NetCue.Apply3D( Game.mAudioListener, mGoalAudioEmitters[ 1 ] );
               } else {
                  NetCue.Apply3D( Game.mAudioListener, mGoalAudioEmitters[ 0 ] );
               }

               if (Game.AudioEnabled) {
                  NetCue.Play();
               }
            }

            return true;
         }

         return false;
      }

      public void Render() {

         if (GameActive) {
            Game.PlayerRend.RenderPlayerLists();
            MatchBall.Render();
         }
      }

      public void PreRender() {
         if (GameActive) {
            HomeTeam.Render();
            AwayTeam.Render();
         }
      }

      /// <summary>
      /// Factorials[k] is the row count of table k, for k from 1.
      /// </summary>
      public static int[] Factorials = {0,1,2,6,24,120,720};
      /// <summary>
      /// Table k holds all k! orderings of 0..k−1, k ints per row, filled by InitPermutationTables;
      /// table 0 is never written.
      /// </summary>
      public int[][] PermutationTables = new int[][] {
         new int[1],
         new int[Factorials[1]],
         new int[Factorials[2] * 2],
         new int[Factorials[3] * 3],
         new int[Factorials[4] * 4],
         new int[Factorials[5] * 5],
         new int[Factorials[6] * 6] };
   }
}
