/*
 * Records the last fifteen seconds of match state in a fixed ring buffer and plays it back by
 * interpolating player render info and ball position between stored frames. RecordFrame is the
 * per-tick entry point. While no replay is active it writes one frame at CurrentIndex, and while a
 * replay is active it hands off to PlaybackFrame instead. StartPlayback picks the starting frame
 * and sets ReplayActive, and Update turns pad input into speed, pause and skip requests.
 * SkipReplay or PlaybackFrame ends the replay, and Init must run before recording so every
 * InfoArray slot is filled before RecordFrame copies into it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Lacrosse
{
    public class ReplayManager
    {
        /// <summary>
        /// Together these size the buffer: 15 * 30 = 450 frames, each with 20 player slots, so
        /// InfoArray holds 9000 entries.
        /// </summary>
        static int NumSecondsToRecord = 15;
        static int NumFramesPerSecond = 30;
        static int NumPlayers = 20;

        /// <summary>
        /// Ball position per frame, indexed by the same frame number as the player blocks in
        /// InfoArray.
        /// </summary>
        private Vector3[] BallPosArray = new Vector3[NumSecondsToRecord * NumFramesPerSecond];
        /// <summary>
        /// Frame f occupies slots f*20 to f*20+19. Home players fill the first slots and away
        /// players follow, so both teams together must fit in NumPlayers.
        /// </summary>
        private PlayerRenderInfo[] InfoArray = new PlayerRenderInfo[NumSecondsToRecord * NumFramesPerSecond * NumPlayers];

        /// <summary>
        /// Count of frames recorded since the last ReSet. It keeps growing after the buffer wraps,
        /// and EndFrame clamps it to the buffer length.
        /// </summary>
        private int EndIndex;
        /// <summary>
        /// Write head of the ring buffer: the slot the next recorded frame goes into, which in a
        /// full buffer also holds the oldest frame.
        /// </summary>
        private int CurrentIndex;
        /// <summary>
        /// Fractional read position: the integer part picks the frame, and the fraction is the
        /// blend weight toward the following frame.
        /// </summary>
        private float PlaybackIndex;
        private float PlaybackSpeed = 1.0f;
        /// <summary>
        /// Kept in ascending order, which the speed stepping methods rely on; 0 freezes playback
        /// without setting the pause flag.
        /// </summary>
        private float[] PlaybackSpeeds = new float[] {0, 0.3f, 0.6f, 1.0f, 1.3f, 1.6f };
        private bool PlaybackPaused;

        public bool UserTriggered;

        public void Init()
        {
            for (int i = 0; i < (NumSecondsToRecord * NumFramesPerSecond * NumPlayers); ++i)
            {
                InfoArray[i] = new PlayerRenderInfo(); 
            }
        }

        public void RecordFrame()
        { 
            // During a replay the recording tick drives playback instead, so nothing is
            // overwritten while it is being watched, and playback advances once per tick.
            if (Game.GameMan.ReplayActive == true)            
            {
                PlaybackFrame();
                return;
            }

            // Outside network games, recording stops while a menu screen is showing.
            if (!Game.MenuMan.CurrentScreen.IsHidden && !Game.GameMan.NetworkGame)
            {               
                return;
            }

            for (int i = 0; i < Game.GameMan.HomeTeam.mPlayers.Count; ++i)
            {
                InfoArray[(CurrentIndex * NumPlayers) + i].Copy(Game.GameMan.HomeTeam.mPlayers[i].PI);
            }
            // Away players are stored after all home players, offset by the home count.
            for (int i = Game.GameMan.HomeTeam.mPlayers.Count; i < Game.GameMan.AwayTeam.mPlayers.Count+ Game.GameMan.HomeTeam.mPlayers.Count; ++i)
            {
                InfoArray[(CurrentIndex * NumPlayers) + i].Copy(Game.GameMan.AwayTeam.mPlayers[i - Game.GameMan.HomeTeam.mPlayers.Count].PI);
            }
            BallPosArray[CurrentIndex] = Game.GameMan.MatchBall.mPos;
            CurrentIndex++;
            // Wraps at 450, so the oldest frame is overwritten next.
            if (CurrentIndex >= (NumSecondsToRecord * NumFramesPerSecond))
            {
                CurrentIndex = 0;
            }
            EndIndex++;
        }
        /// <summary>
        /// Number of valid frames: EndIndex until the buffer first fills, then 450.
        /// </summary>
        private int EndFrame()
        {
            if (EndIndex <= (NumSecondsToRecord * NumFramesPerSecond))
            {
                return EndIndex;
            }
            return NumSecondsToRecord * NumFramesPerSecond;
        }
        public void DecreasePlaybackSpeed()
        {
            float PreviousSpeed = 0.0f;
            // Finds the largest listed speed below the current one, e.g. 1.0 steps to 0.6. At 0
            // nothing is lower, so it stays 0.
            foreach (float speed in PlaybackSpeeds)
            {
                if (speed < PlaybackSpeed)
                {
                    PreviousSpeed = speed;                    
                }
            }
            PlaybackSpeed = PreviousSpeed;
        }
        public void IncreasePlaybackSpeed()
        {     
            // Takes the first listed speed above the current one, e.g. 0.6 steps to 1.0. At 1.6
            // nothing is higher, so nothing changes.
            foreach (float speed in PlaybackSpeeds)
            {
                if (speed > PlaybackSpeed)
                {
                    PlaybackSpeed = speed;                    
                    break;
                }
            }   
        }
        public bool IsPaused()
        {
            return PlaybackPaused;
        }
        public void SkipReplay(bool Local)
        {
            if (Game.GameMan.ReplayActive == false)
            {
                return;
            }

            Game.GameMan.ReplayActive = false;
            // A user-triggered replay brings back the menu screen. An automatic one instead runs
            // the same midfield swaps that its natural end in PlaybackFrame runs.
            if (UserTriggered)
            {
                Game.MenuMan.CurrentScreen.IsHidden = false;
            }
            else
            {
                Game.GameMan.HomeTeam.AutoSwapMiddie();
                Game.GameMan.AwayTeam.AutoSwapMiddie();
            }

            // Only the machine where the skip started sends the message, so a skip received with
            // Local false is not sent back.
            if (Local && Game.GameMan.NetworkGame)
            {                
                Game.GameMan.GameNet.SendSkipReplay();  
            }
        }
        public void Update()
        {
            if (Game.GameMan.ReplayActive == false)
            {
                return;
            }

            // Each pad counts a button only when it is pressed this tick and was released last
            // tick, so holding a button acts once.
            for (int p = 0; p < Game.CurrentPadState.Length; ++p)
            {
                if (UserTriggered)
                {
                    if (Game.CurrentPadState[p].Buttons.LeftShoulder == ButtonState.Pressed && Game.LastPadState[p].Buttons.LeftShoulder == ButtonState.Released)            
                    {
                        DecreasePlaybackSpeed();
                    }
                    if (Game.CurrentPadState[p].Buttons.RightShoulder == ButtonState.Pressed && Game.LastPadState[p].Buttons.RightShoulder == ButtonState.Released)
                    {
                        IncreasePlaybackSpeed();
                    }
                }
                // Any pad can skip, whether or not the replay was user-triggered.
                if (Game.CurrentPadState[p].Buttons.Y == ButtonState.Pressed && Game.LastPadState[p].Buttons.Y == ButtonState.Released)
                {
                    SkipReplay(true);
                }

                if (UserTriggered)
                {
                    if (Game.CurrentPadState[p].Buttons.X == ButtonState.Pressed && Game.LastPadState[p].Buttons.X == ButtonState.Released)
                    {
                        PlaybackPaused = !PlaybackPaused;                        
                    }
                }
                
            }
        }

        /// <summary>
        /// EndFrame then reports zero valid frames; the stored data stays but will be overwritten.
        /// </summary>
        public void ReSet()
        {
            EndIndex = 0;
            CurrentIndex = 0;
            PlaybackIndex = 0.0f;
        }

        public void PlaybackFrame()
        {
            // Next frame to blend toward, wrapping to 0 past the last valid frame.
            int nextframe = (int)PlaybackIndex + 1;
            if (nextframe >= EndFrame())
            {
                nextframe = 0;
            }
            // The playhead has caught up with the write head. An automatic replay ends here, and
            // the blend target is held on the current frame so it never blends across the seam
            // into the oldest frame. The camera is set to cut.
            if (((int)PlaybackIndex == CurrentIndex) || (nextframe == CurrentIndex))
            {
                if (!UserTriggered)
                {
                    Game.GameMan.ReplayActive = false;
                    Game.GameMan.HomeTeam.AutoSwapMiddie();
                    Game.GameMan.AwayTeam.AutoSwapMiddie();
                }
                nextframe = (int)PlaybackIndex;
                Game.GameCamera.CutCamera = true;
            }

            // Example: PlaybackIndex 10.6 blends frame 10 toward frame 11 with weight 0.6.
            float iLerp = PlaybackIndex - (int)PlaybackIndex;
            for (int i = 0; i < Game.GameMan.HomeTeam.mPlayers.Count; ++i)
            {
                Game.GameMan.HomeTeam.mPlayers[i].PI.Interpolate(InfoArray[((int)PlaybackIndex * NumPlayers) + i], InfoArray[(nextframe * NumPlayers) + i], iLerp);
            }
            for (int i = Game.GameMan.HomeTeam.mPlayers.Count; i < Game.GameMan.AwayTeam.mPlayers.Count+ Game.GameMan.HomeTeam.mPlayers.Count; ++i)
            {
                Game.GameMan.AwayTeam.mPlayers[i - Game.GameMan.HomeTeam.mPlayers.Count].PI.Interpolate(InfoArray[((int)PlaybackIndex * NumPlayers) + i], InfoArray[(nextframe * NumPlayers) + i], iLerp);
            }

            Game.GameMan.MatchBall.mRenderPos = Vector3.Lerp(BallPosArray[(int)PlaybackIndex], BallPosArray[nextframe], iLerp);

            if (PlaybackPaused == false)
            {
                PlaybackIndex += PlaybackSpeed;

                // Repeats the end check after advancing, so an automatic replay stops on the tick
                // it reaches the write head.
                if (((int)PlaybackIndex == CurrentIndex) || (nextframe == CurrentIndex))
                {
                    if (!UserTriggered)
                    {
                        Game.GameMan.ReplayActive = false;
                        Game.GameMan.HomeTeam.AutoSwapMiddie();
                        Game.GameMan.AwayTeam.AutoSwapMiddie();
                    }
                }
                
                // Wraps past the last valid frame, so a user-triggered replay loops until it is
                // skipped.
                if ((int)PlaybackIndex >= EndFrame())
                {
                    PlaybackIndex = 0.0f;
                }                
            }
        }
        public void StartPlayback(bool User_Triggered)
        {  
            Game.GameMan.ReplayActive = true;
            PlaybackPaused = false;
            PlaybackSpeed = 1.0f;
            // Slot after the write head, which is the oldest frame when the buffer is full.
            PlaybackIndex = (CurrentIndex + 1);
            Game.GameCamera.CutCamera = true;

            // If not User Triggered make the Replay be 5 seconds before the most recent frame recorded.
            if (User_Triggered==false)
            {
                // Steps 150 frames back from the write head and wraps by the valid-frame count if
                // negative. With a full buffer and CurrentIndex 40: 40 - 150 + 450 = 340. Before
                // the buffer fills, EndFrame equals CurrentIndex, so 40 gives -70, which is
                // clamped to 0.
                PlaybackIndex = CurrentIndex - (5 * NumFramesPerSecond);
                if (PlaybackIndex < 0)
                {
                    PlaybackIndex += EndFrame();
                    if (PlaybackIndex < 0)
                    {
                        PlaybackIndex = 0;
                    }
                }               
            }
            // Catches a start past the valid frames. For example, a user replay before the buffer
            // fills starts at CurrentIndex + 1, which is beyond EndFrame.
            if ((int)PlaybackIndex >= EndFrame())
            {
                PlaybackIndex = 0.0f;
            }
            UserTriggered = User_Triggered;
            Game.GameMan.StopRumble();
        }
    }
}
