/*
 * Runs the game loop with the frame split between the main thread, which draws, and a dedicated
 * update thread that runs the simulation alongside it. The first Draw starts that thread. After
 * that, each EndDraw presents the frame, waits on UpdateThreadEnd for the step in flight, copies
 * game state into render structures and shirt textures, and then releases the next step through
 * UpdateThreadStart, so one update runs while the next frame is drawn. The update thread polls
 * pads and keyboard into shared static state, handles pause and single-stepping, and updates the
 * managers. The main-thread Update only handles quitting and the Tab full-screen toggle.
 */
using System;
using System.Threading;
using System.ComponentModel; // For Background loader in first screen
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;

namespace Lacrosse
{
    public class Game : Microsoft.Xna.Framework.Game
    {
        public static GraphicsDeviceManager graphics;
        public static ContentManager content;
        /// <summary>
        /// A second content manager kept apart from content; UnloadContent empties both when the
        /// device goes away.
        /// </summary>
        public static ContentManager LoadThreadContent;

        public static bool RenderOSD = true;


        //Audio Globals
        public static AudioEngine audioEngine;
        /// <summary>
        /// In Initialize, CommentaryWaveBank and MusicWaveBank are opened as streaming banks
        /// (offset 0, packet size 16), while GameWaveBank is loaded whole into memory.
        /// </summary>
        WaveBank CommentaryWaveBank, GameWaveBank, MusicWaveBank;
        public static SoundBank MusicSoundBank, GameSoundBank, CommentarySoundBank;
        public static bool AudioEnabled = true;

        // Input globals
        public static AudioListener mAudioListener = new AudioListener();
        /// <summary>
        /// Both arrays are indexed by PlayerIndex 0 to 3. Before polling, ThreadUpdate copies each
        /// Current entry into Last, so a fresh press is Current pressed while Last is not.
        /// </summary>
        public static GamePadState[] LastPadState = new GamePadState[4];
        public static GamePadState[] CurrentPadState = new GamePadState[4];
        public static KeyboardState LastKeyboardState, CurrentKeyboardState;
        public static bool PauseOnXEnabled = false;
        /// <summary>
        /// Toggled on the update thread by a fresh X press, and only while PauseOnXEnabled is set;
        /// while true, a full game step runs only when a frame step is requested.
        /// </summary>
        public bool GameXPaused = false;

        public static bool LaunchBrowserOnBail = false;
        public static string BailURL = "";

        //Managers
        public static MenuManager MenuMan = new MenuManager();
        public static Renderer GameRenderer = new Renderer();
        public static Camera GameCamera = new Camera();
        public static PitchRenderer PitchRend = new PitchRenderer();
        public static GameManager GameMan = new GameManager();
        public static ReplayManager ReplayMan = new ReplayManager();
        public static PlayerRenderer PlayerRend = new PlayerRenderer();
        public static OSDRenderer OSDRend = new OSDRenderer();
        public static Settings GameSettings = new Settings();

        public static bool ServerStatRequest = false;
        public static string ServerWelcomeMessage = "";
        public static Version ServerVersion = new Version("0.0.0.0");
        public static bool ServerVersionValid = false;
        public static System.Diagnostics.Stopwatch LoadingTimer = new System.Diagnostics.Stopwatch();
        public static DateTime StartTime;


        //Client Source version (Not server)
        public static Version GameVersion = new Version("1.0.0.0");

        /// <summary>
        /// Window sizes for wide displays; the 43 pair below is chosen for 4:3 displays.
        /// Window_ClientSizeChanged overwrites the windowed pair, and ToggleFullScreen restores it
        /// when leaving full screen.
        /// </summary>
        public static int preferredWindowWidth = 1280;
        public static int preferredWindowHeight = 720;
        public static int preferredWindowWidth43 = 1280;
        public static int preferredWindowHeight43 = 960;
        public static StorageDevice SaveDevice = null;
        public enum SaveDeviceStates { eSaveDeviceNotChosen, eSaveDeviceChosen, eSaveDeviceChosenNull };
        public static SaveDeviceStates SaveDeviceChosen = SaveDeviceStates.eSaveDeviceNotChosen;

        /// <summary>
        /// Recomputed by Draw once every 20 frames from real elapsed time.
        /// </summary>
        public static float m_fps = 0;
        public static IAsyncResult SaveResult;

        /// <summary>
        /// Written by Draw and read by the update thread's base.Update, so each step runs with the
        /// time of the most recent Draw.
        /// </summary>
        public static GameTime CurrentGameTime;

        // For handling threaded render
        public volatile bool UpdateInProgress			= false;
        /// <summary>
        /// Handshake between the threads: EndDraw (or the first Draw) sets UpdateThreadStart to
        /// release one step, and the update thread sets UpdateThreadEnd when that step is done.
        /// Both start unsignalled in Initialize.
        /// </summary>
        public ManualResetEvent UpdateThreadExit		= null;
		public AutoResetEvent UpdateThreadStart			= null;
		public AutoResetEvent UpdateThreadEnd			= null;
		public Thread UpdateThread						= null;
        public bool ThreadedUpdate = true;
        /// <summary>
        /// True until the first Draw has started the update and loading threads.
        /// </summary>
        private bool firstrun = true;

        // For performance monitoring
        public static System.Diagnostics.Stopwatch UpdateTimer = new System.Diagnostics.Stopwatch();
        public static System.Diagnostics.Stopwatch RenderTimer = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Frame count and the real time at the start of the current 20-frame FPS window.
        /// </summary>
        private int m_numframes = 0;
        private double m_FPSTime = 0;

        public static bool spewoutput = false;

        /// <summary>
        /// Creates the graphics and content managers and picks the back buffer size from the
        /// display's aspect ratio. It also fixes the step rate and replaces GameVersion with the
        /// assembly's version.
        /// </summary>
        public Game()
        {
            graphics = new GraphicsDeviceManager(this);
            content = new ContentManager(this.Services);
            LoadThreadContent = new ContentManager(this.Services);
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;

            // Work out what aspect ratio of screen. If 4:3 its an old TV then use 4:3 resolution
            int Height = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            int Width = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            // A ratio above 0.74 counts as 4:3. For example, 768/1024 = 0.75 picks 1280x960, while
            // 1080/1920 = 0.5625 picks 1280x720.
            if ((float)Height / (float)Width > 0.74f) //4:3 
            {
                graphics.PreferredBackBufferWidth = preferredWindowWidth43;    // Set the window width
                graphics.PreferredBackBufferHeight = preferredWindowHeight43;  // Set the window height
            }
            else
            {
                graphics.PreferredBackBufferWidth = preferredWindowWidth;    // Set the window width
                graphics.PreferredBackBufferHeight = preferredWindowHeight;  // Set the window height
            }

            graphics.SynchronizeWithVerticalRetrace = true;

            IsFixedTimeStep = true;
            
            // 33 ms per fixed step gives about 30.3 steps per second.
            TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 33); //1000/30  - 30FPS - For Video!

            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            graphics.ApplyChanges();
            Components.Add(new GamerServicesComponent(this));

            AssemblyName assname = this.GetType().Assembly.GetName();
            GameVersion = assname.Version;
        }

        protected override void Initialize()
        {
            StartTime = DateTime.Now;

            UpdateThreadExit	= new ManualResetEvent(false);
			UpdateThreadStart	= new AutoResetEvent(false);
			UpdateThreadEnd		= new AutoResetEvent(false);

            //Set up Audio Engine
            audioEngine = new AudioEngine("XActProjectFile.xgs");
            GameWaveBank = new WaveBank(audioEngine, "InGameSounds.xwb");
            CommentaryWaveBank = new WaveBank(audioEngine, "Commentary.xwb",0,16);
            MusicWaveBank = new WaveBank(audioEngine, "Music.xwb", 0, 16);

            GameSoundBank = new SoundBank(audioEngine, "InGameBank.xsb");
            MusicSoundBank = new SoundBank(audioEngine, "MusicBank.xsb");
            CommentarySoundBank = new SoundBank(audioEngine, "Commentary Bank.xsb");

            // The framework's Initialize calls LoadContent, so the managers' graphics content is
            // loaded before their Initialize and Init calls below.
            base.Initialize();
            //game initailization here.

            MenuMan.Initialize();
            GameRenderer.Initialize();
            PitchRend.Init();
            OSDRend.Init();
            PlayerRend.Init();
            GameMan.Init();
            ReplayMan.Init();

            GameCamera.Init();
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
         
        }

        /// <summary>
        /// In windowed mode, stores the new client size as the windowed size that ToggleFullScreen
        /// returns to, and rebuilds the menu render targets to match it.
        /// </summary>
        void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
            if (!pp.IsFullScreen)
            {
                preferredWindowHeight = Window.ClientBounds.Height;
                preferredWindowWidth = Window.ClientBounds.Width;
                MenuMan.CreateRenderTargets();
            }
        }

        protected override void LoadContent()
        {
            MenuMan.LoadGraphicsContent();
            GameRenderer.LoadGraphicsContent();

            if (GameMan.LoadingCompleted)
            {
                GameMan.LoadThreadUpdate();
            }

            // A device recreated after the update thread started comes here after UnloadContent,
            // which aborted that thread: a new one takes over, and the end of the step it broke
            // off is signalled so that EndDraw does not wait for it. A second load that was cut
            // off the same way starts again, as the match start waits for it.
            if (UpdateThread != null)
            {
                UpdateThread = new Thread(StartThread);
                UpdateThread.Start();
                UpdateThreadEnd.Set();
            }
            if (GameMan.SecondLoadingStarted && !GameMan.SecondLoadingCompleted)
            {
                GameMan.SecondLoadingThread = new Thread(GameMan.SecondLoadThreadUpdate);
                GameMan.SecondLoadingThread.Start();
            }
        }
        protected override void UnloadContent()
        {
            // Both content managers are emptied before the threads are aborted; LoadContent
            // restarts the update thread and any unfinished second load.
            content.Unload();
            LoadThreadContent.Unload();

            if (GameMan.SecondLoadingThread != null)
                GameMan.SecondLoadingThread.Abort();

            if (UpdateThread != null)
                UpdateThread.Abort();
        }
        
        /// <summary>
        /// Body of the update thread. It is pinned to one hardware thread and loops forever; it
        /// only ends through Abort in UnloadContent (LoadContent starts another when the device
        /// comes back) or on quit.
        /// </summary>
        private void StartThread()
        {
            Thread th = System.Threading.Thread.CurrentThread;
			th.SetProcessorAffinity(new int[] { 4 }); // Third core

			while(true)
			{
				ThreadUpdate();
			};
        }
        /// <summary>
        /// One simulation step on the update thread. It blocks until released, polls input, applies
        /// pause and frame-step rules, updates the managers, and then signals completion for
        /// EndDraw.
        /// </summary>
        private void ThreadUpdate()
        {
			// Auto-reset, so each Set from the main thread lets exactly one step through.
			UpdateThreadStart.WaitOne();

            // Runs the base game's component update, including the gamer services component, on
            // this thread with the time stored by Draw.
            base.Update(CurrentGameTime);
            audioEngine.Update();
            for (int i = 0; i < CurrentPadState.Length; i++)
            {
                LastPadState[i] = CurrentPadState[i];
                CurrentPadState[i] = GamePad.GetState((PlayerIndex)i);
            }
            LastKeyboardState = CurrentKeyboardState;
            CurrentKeyboardState = Keyboard.GetState();

            if (PauseOnXEnabled)
            {
                // Each pad with a fresh X press flips the pause once. If two pads press X in the
                // same step, the flips cancel and the pause state does not change.
                for (int i = 0; i < CurrentPadState.Length; i++)
                {
                    if (CurrentPadState[i].Buttons.X == ButtonState.Pressed)
                    {
                        if (LastPadState[i].Buttons.X != ButtonState.Pressed)
                        {
                            if (GameXPaused)
                                GameXPaused = false;
                            else
                                GameXPaused = true;
                        }
                    }
                }
            }

            // While paused, a fresh A press on any pad allows one full step, and a left trigger
            // held above 0.1 allows a full step on every pass, so play advances frame by frame.
            bool UpdateThisFrame = true;
            if (GameXPaused)
            {
                UpdateThisFrame = false;
                for (int i = 0; i < CurrentPadState.Length; i++)
                {
                    if (CurrentPadState[i].Buttons.A == ButtonState.Pressed)
                    {
                        if (LastPadState[i].Buttons.A != ButtonState.Pressed)
                        {
                            UpdateThisFrame = true;
                        }
                    }
                    if (CurrentPadState[i].Triggers.Left > 0.1f)
                        UpdateThisFrame = true;
                }
            }

            // A full step updates the game, replay, menus, camera and player renderer in that
            // order.
            if (UpdateThisFrame)
            {

                GameMan.Update();
                ReplayMan.Update();
                MenuMan.Update();
                
                GameCamera.Update();

                PlayerRend.Update();
            }
            else
            {
                // While paused, GameMan and PlayerRend are held; replay, menus and camera keep
                // updating so menus and camera still respond.
                ReplayMan.Update();
                MenuMan.Update();

                GameCamera.Update();
            }

            // Lets EndDraw go on; it waits on this before touching game state.
            UpdateThreadEnd.Set();
        }
        /// <summary>
        /// Main-thread update. The simulation runs on the update thread, so this only handles
        /// quitting and the Tab toggle, and it is timed by UpdateTimer.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            {
                UpdateTimer.Start(); // Main Thread
            }

            if (GameMan.QuitRequested)
            {
                // Both worker threads are aborted before Exit so neither keeps running past
                // shutdown.
                GameMan.SecondLoadingThread.Abort();
                UpdateThread.Abort();
                this.Exit();
            }
            
            if (!Guide.IsVisible)
            {
                // Tab is detected from keyboard states captured by the update thread's last step,
                // and only while the Guide is not shown; the toggle also saves settings.
                if (CurrentKeyboardState.IsKeyDown(Keys.Tab) && !LastKeyboardState.IsKeyDown(Keys.Tab))
                {
                    ToggleFullScreen(true);
                }
            }


            UpdateTimer.Stop(); // Main Thread

        }
        public void DoScreenShots()
        {
        }

        /// <summary>
        /// Synchronisation point of the frame. It presents, waits for the running update step, and
        /// copies shared state while that thread is blocked. It then releases the next step, which
        /// runs while the following frame is drawn.
        /// </summary>
        protected override void EndDraw()
        {
			base.EndDraw();


            // Until this returns, the update thread may still be changing game state, so nothing
            // below may run before it.
            UpdateThreadEnd.WaitOne();

            // Player render structures, camera transform, ball positions and the replay frame are
            // all taken from the same finished step.
            GameMan.UpdatePlayersRenderStructs();
            GameRenderer.UpdateTransform();
            GameMan.MatchBall.SyncPositions();
            ReplayMan.RecordFrame();
            
            // Full shirt redraws are done before the partial updates below. Each flag is cleared
            // before its work.
            if (GameMan.HomeTeam.NeedsFullShirtRenderUpdate)
            {
                GameMan.HomeTeam.NeedsFullShirtRenderUpdate = false;
                GameMan.HomeTeam.RenderShirtTexs();
            }
            if (GameMan.AwayTeam.NeedsFullShirtRenderUpdate)
            {
                GameMan.AwayTeam.NeedsFullShirtRenderUpdate = false;
                GameMan.AwayTeam.RenderShirtTexs();
            }

            // The flag is cleared even when the front-end body is null, so in that case this
            // partial update is dropped and not retried.
            if (GameMan.HomeTeam.NeedsShirtRenderUpdate)
            {
                GameMan.HomeTeam.NeedsShirtRenderUpdate = false;
                if(MenuMan.FEHomeBody!=null)
                    GameMan.HomeTeam.UpdateShirtTex(MenuMan.FEHomeBody);
            }
            if (GameMan.AwayTeam.NeedsShirtRenderUpdate)
            {
                GameMan.AwayTeam.NeedsShirtRenderUpdate = false;
                if (MenuMan.FEAwayBody != null)
                    GameMan.AwayTeam.UpdateShirtTex(MenuMan.FEAwayBody);
            }
            // Hides the current screen once, after this frame has been shown; the next Draw then
            // picks the hidden-screen clear colour.
            if (MenuMan.HideNextFrame)
            {
                if(MenuMan.CurrentScreen !=null)
                    MenuMan.CurrentScreen.IsHidden = true;
                MenuMan.HideNextFrame = false;
            }
            {   
				UpdateThreadStart.Set();
            }

        }
        /// <summary>
        /// Draws one frame on the main thread. The first call instead starts the worker threads and
        /// returns after base.Draw. Later calls clear, render menus and, outside the intro, the
        /// pitch, players, goals, OSD and fade, then compose the menus into the frame buffer.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            CurrentGameTime = gameTime;
            
             if (firstrun)
             {
				 // One small loop is rendered before any thread starts.
				 GameMan.RenderSmallLoop(); // The Window MUST BE RENDERED IN.


                 // Setup the Update thread, and the Loading Thread
                
                 System.Threading.Thread.MemoryBarrier();
                 // The barriers around the thread start make the fields set on this thread visible
                 // to the update thread before it runs.
                 UpdateThread	  = new Thread(StartThread);
				 UpdateThread.Start();

                 // The first step runs to completion before the loading thread starts.
                 UpdateThreadStart.Set();
				 UpdateThreadEnd.WaitOne();

				 UpdateThreadStart.Set(); // First Update will actually run twice
				System.Threading.Thread.MemoryBarrier();

                
                // The loading thread is created elsewhere and only started here, at highest
                // priority.
                GameMan.LoadingThread.Priority = ThreadPriority.Highest;
                GameMan.LoadingThread.Start();

                firstrun = false;
                base.Draw(gameTime);
                return;
            }

            string[] PerfStrings = new string[20];
            int PerfStringCount = 0;
            RenderTimer.Start(); // Main thread

            // On the very first counted frame, the FPS window opens at the current real time.
            if (m_numframes == 0)
            {
                m_FPSTime = gameTime.TotalRealTime.TotalSeconds;
            }
            m_numframes++;

            spewoutput = false;
            // Every 20 frames, fps is 20 divided by the seconds since the window opened: 20 frames
            // in 0.8 s gives 25. Both timers are then reset, so their readings cover one 20-frame
            // window at most.
            if (m_numframes % 20 == 0)
            {
                m_fps = 20.0f / (float)(gameTime.TotalRealTime.TotalSeconds - m_FPSTime);
                m_FPSTime = (float)gameTime.TotalRealTime.TotalSeconds;
                RenderTimer.Stop();

                UpdateTimer.Reset();
                RenderTimer.Reset();

                RenderTimer.Start();
            }

            GameRenderer.SetPerFrameDefaults();

            // White when the current screen is visible and blue when it is hidden, with depth
            // cleared to 0 and stencil to 0.
            if (!MenuMan.CurrentScreen.IsHidden)
            {
                graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, Color.White, 0f, 0);
            }
            else
            {
                graphics.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.Stencil | ClearOptions.DepthBuffer, new Color(109, 151, 198), 0f, 0);
            }

            // This second clear overwrites the target colour set by the clear above.
            graphics.GraphicsDevice.Clear(new Color(50, 40, 40));

            MenuMan.Render(gameTime);
            // While the intro is showing, only the menus are rendered.
            if (!MenuMan.mDisplayingIntro)
            {
                if (spewoutput) { PerfStrings[PerfStringCount++] = "Render Time 1:" + RenderTimer.Elapsed.TotalMilliseconds.ToString(); RenderTimer.Reset(); RenderTimer.Start(); }
                GameMan.PreRender();
                if (spewoutput) { PerfStrings[PerfStringCount++] = "Render Time 2:" + RenderTimer.Elapsed.TotalMilliseconds.ToString(); RenderTimer.Reset(); RenderTimer.Start(); }
                PitchRend.Render(gameTime);
                if (spewoutput) { PerfStrings[PerfStringCount++] = "Render Time" + PerfStringCount.ToString() + " :" + RenderTimer.Elapsed.TotalMilliseconds.ToString(); RenderTimer.Reset(); RenderTimer.Start(); }
                GameMan.Render();
                if (spewoutput) { PerfStrings[PerfStringCount++] = "Render Time" + PerfStringCount.ToString() + " :" + RenderTimer.Elapsed.TotalMilliseconds.ToString(); RenderTimer.Reset(); RenderTimer.Start(); }
                PitchRend.RenderGoals();
                OSDRend.Render();
                GameMan.RenderFade();
                DoScreenShots();
            }

            MenuMan.RenderToFrameBuffer();

            // Counts down by this frame's elapsed milliseconds and may end below zero: for
            // example, 20 minus 33 gives -13.
            if (MenuMan.TransitionTimer > 0)
            {
                MenuMan.TransitionTimer -= gameTime.ElapsedGameTime.Milliseconds;
            }

            base.Draw(gameTime);
            if (spewoutput) { PerfStrings[PerfStringCount++] = "Render Time" + PerfStringCount.ToString() + " :" + RenderTimer.Elapsed.TotalMilliseconds.ToString(); RenderTimer.Reset(); RenderTimer.Start(); }

            RenderTimer.Stop(); // Main thread

            if (spewoutput)
            {
                for (int i = 0; i < PerfStringCount - 1; i++)
                {

                }
            }

        }

        /// <summary>
        /// Switches between windowed and full screen. The back buffer size and vertical sync are
        /// set before the switch, the menu render targets are rebuilt for the new size, and
        /// settings are optionally saved.
        /// </summary>
        public static void ToggleFullScreen(bool SaveSettings)
        {
            {
                PresentationParameters pp = graphics.GraphicsDevice.PresentationParameters;
                // Leaving full screen restores the stored windowed size and turns vertical sync
                // off.
                if (pp.IsFullScreen)
                {
                    graphics.PreferredBackBufferWidth = preferredWindowWidth;    // Set the window width
                    graphics.PreferredBackBufferHeight = preferredWindowHeight;  // Set the window height
                    graphics.SynchronizeWithVerticalRetrace = false;

                }
                else
                {
                    // Entering full screen uses the adapter's current display mode, so the back
                    // buffer matches the desktop resolution, with vertical sync on.
                    GraphicsAdapter Adapter = graphics.GraphicsDevice.CreationParameters.Adapter;
                    graphics.PreferredBackBufferWidth = Adapter.CurrentDisplayMode.Width;    // Set the window width
                    graphics.PreferredBackBufferHeight = Adapter.CurrentDisplayMode.Height;  // Set the window height
                    graphics.SynchronizeWithVerticalRetrace = true;

                }


                graphics.ToggleFullScreen();
                // The menu render targets depend on the back buffer size, so they are rebuilt
                // after every switch.
                MenuMan.CreateRenderTargets();
            }

            if (SaveSettings)
            {
                GameSettings.Save();
            }
        }

    }
}
