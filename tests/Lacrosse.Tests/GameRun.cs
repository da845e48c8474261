using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

// One game at a time: the storage folder and the network port are named by process-wide
// environment variables.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Lacrosse.Tests
{
    /// <summary>
    /// Runs the game as Program does (new Game, Run) in an AppDomain of its own, so that its
    /// statics start afresh, with standard input fed one pad line per logic step by the test and
    /// standard output (the screen text) kept for it.
    /// </summary>
    public class GameRun : MarshalByRefObject, IDisposable
    {
        private AppDomain mDomain;
        private GameRun mRemote;

        // Inside the game's domain
        private readonly Queue<string> mLines = new Queue<string>();
        private bool mReaderWaiting;
        private readonly StringWriter mOut = new StringWriter();
        private TextWriter mSyncOut;
        private Lacrosse.Game mGame;
        private Thread mThread;
        private Exception mCrash;

        /// <summary>
        /// Starts the game. Saves go to a new folder; fullGame ends the trial as a test may.
        /// </summary>
        public static GameRun Start(bool fullGame, string saves = null)
        {
            GameRun run = new GameRun();
            run.Saves = saves ?? Path.Combine(Path.GetTempPath(), "lacrosse-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(run.Saves);
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            run.mDomain = AppDomain.CreateDomain("game", null, setup);
            run.mRemote = (GameRun)run.mDomain.CreateInstanceAndUnwrap(typeof(GameRun).Assembly.FullName, typeof(GameRun).FullName);
            run.mRemote.Begin(fullGame, run.Saves);
            return run;
        }

        public string Saves { get; private set; }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private void Begin(bool fullGame, string saves)
        {
            Environment.SetEnvironmentVariable("LACROSSE_SAVES", saves);
            if (fullGame)
            {
                Guide.SimulateTrialMode = false;
            }
            Console.SetIn(new LineFeed(this));
            mSyncOut = TextWriter.Synchronized(mOut);
            Console.SetOut(mSyncOut);
            mThread = new Thread(() =>
            {
                try
                {
                    using (Lacrosse.Game game = new Lacrosse.Game())
                    {
                        mGame = game;
                        game.Run();
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    mCrash = e;
                }
                lock (mLines)
                {
                    Monitor.PulseAll(mLines);
                }
            });
            mThread.Start();
        }

        /// <summary>
        /// Hands the game one pad line (one logic step) and waits until that step has ended and
        /// the game asks for the next line.
        /// </summary>
        public void Send(string line)
        {
            mRemote.Enqueue(line);
            mRemote.WaitForReader();
        }

        /// <summary>
        /// Feeds empty lines until the latest screen holds the text; fails after maxSteps.
        /// </summary>
        public void WaitFor(string text, int maxSteps = 20000)
        {
            for (int i = 0; i < maxSteps; i++)
            {
                if (Screen.Contains(text))
                {
                    return;
                }
                Send("");
            }
            throw new Exception("\"" + text + "\" not shown; last screen:\n" + Screen);
        }

        /// <summary>
        /// Feeds the lines, each followed by one empty line so a press is released again.
        /// </summary>
        public void Press(params string[] lines)
        {
            foreach (string line in lines)
            {
                Send(line);
                Send("");
            }
        }

        /// <summary>
        /// From the start to the main menu, then Local Game > Play Friendly with pad one on the
        /// home side, through equipment and controls to the first face-off.
        /// </summary>
        public void StartFriendly()
        {
            WaitFor("start");
            Press("Start");
            WaitFor("exit game");
            PlayFriendly();
        }

        /// <summary>
        /// From the main menu: Local Game > Play Friendly, pad one on the home side, to the match.
        /// </summary>
        public void PlayFriendly()
        {
            Press("A");
            WaitFor("play friendly");
            Press("A");
            WaitFor("Not Signed In");
            Press("DPadLeft");
            WaitFor("Change Team");
            Press("A");
            WaitFor("Helmet 1");
            Press("A");
            WaitFor("Ball");
            Press("A");
            WaitFor("15:00");
        }

        /// <summary>
        /// From the main menu (full game): Local Game > Season Mode, the first team, Num Teams down
        /// to four (bracket of two), the next team as opposition and two drawn by the game, to the
        /// first week's fixtures.
        /// </summary>
        public void StartFourTeamSeason()
        {
            Press("A");
            WaitFor("season mode");
            Press("DPadDown", "A");
            WaitFor("CHOOSE YOUR TEAM");
            Press("A");
            WaitFor("SEASON OPTIONS");
            Press("DPadLeft", "DPadLeft", "DPadLeft", "DPadLeft", "DPadLeft");
            Press("DPadDown", "DPadDown", "DPadDown", "A");
            WaitFor("CHOOSE OPPOSITION");
            Press("DPadDown", "A", "Start");
            WaitFor("WEEK 1");
        }

        /// <summary>
        /// Feeds the line until the game's state satisfies the check; fails after maxSteps.
        /// </summary>
        public int Until(Func<bool> check, int maxSteps, string line = "")
        {
            for (int i = 0; i < maxSteps; i++)
            {
                Sync();
                if (Get(check))
                {
                    return i;
                }
                Send(line);
            }
            throw new Exception("not reached; last screen:\n" + Screen);
        }

        /// <summary>
        /// Pad one runs its player to a loose ball (its side's throws wait for it) and presses A
        /// now and then (picking up, passing) until full time.
        /// </summary>
        public void PlayToFullTime()
        {
            for (int i = 0; i < 100000; i++)
            {
                string move = Get(() => PadOneMove());
                if (move == null)
                {
                    return;
                }
                // While the ball is held nothing waits for pad one, so ten steps go at once.
                Send(i % 20 == 0 ? "A" : move == "" ? "wait 10" : move);
            }
            throw new Exception("full time not reached; " + Get(() => Game.GameMan.GameState.ToString()) + " last screen:\n" + Screen);
        }

        // Null at full time, else the stick push that takes pad one's player towards a loose ball
        // in play or at its own side's throw, or off the spot at the other side's throw.
        private static string PadOneMove()
        {
            if (Game.GameMan.GameState == GameManager.eGameState.FullTime)
            {
                return null;
            }
            bool awayThrow = Game.GameMan.GameState == GameManager.eGameState.AwayThrow;
            if (!awayThrow && Game.GameMan.GameState != GameManager.eGameState.InPlay && Game.GameMan.GameState != GameManager.eGameState.HomeThrow)
            {
                return "";
            }
            foreach (Player p in Game.GameMan.HomeTeam.mPlayers)
            {
                // The other side's throw waits while a home player stands within 5 units of the spot.
                Microsoft.Xna.Framework.Vector3 to = awayThrow ? p.GetPos() - Game.GameMan.mSetPiecePosn : Game.GameMan.MatchBall.mPos - p.GetPos();
                if (p.mPlayerControlled == 0 && Game.GameMan.MatchBall.mHeldBy == null && (!awayThrow || to.LengthSquared() < 6 * 6))
                {
                    if (Math.Abs(to.X) > Math.Abs(to.Y))
                    {
                        return to.X > 0 ? "LeftThumbstickRight" : "LeftThumbstickLeft";
                    }
                    return to.Y > 0 ? "LeftThumbstickUp" : "LeftThumbstickDown";
                }
            }
            return "";
        }

        /// <summary>
        /// The text of the last frame printed.
        /// </summary>
        public string Screen
        {
            get
            {
                string all = Output;
                int at = all.LastIndexOf("--- frame ", StringComparison.Ordinal);
                return at < 0 ? "" : all.Substring(at);
            }
        }

        public string Output
        {
            get { return mRemote.ReadOutput(); }
        }

        /// <summary>
        /// Runs a function on the game's own state, inside its domain.
        /// </summary>
        public T Get<T>(Func<T> read)
        {
            return (T)mRemote.Call(read);
        }

        /// <summary>
        /// Waits until the game asks for its next line, so the step last handed over has ended.
        /// </summary>
        public void Sync()
        {
            mRemote.WaitForReader();
        }

        public bool Ended
        {
            get { return mRemote.HasEnded(); }
        }

        private object Call(Delegate read)
        {
            return read.DynamicInvoke();
        }

        private string ReadOutput()
        {
            if (mCrash != null)
            {
                throw new Exception("The game crashed: " + mCrash);
            }
            lock (mSyncOut)
            {
                return mOut.ToString();
            }
        }

        private bool HasEnded()
        {
            return !mThread.IsAlive;
        }

        private void Enqueue(string line)
        {
            lock (mLines)
            {
                mLines.Enqueue(line);
                Monitor.PulseAll(mLines);
                while (mLines.Count > 0 && mThread.IsAlive)
                {
                    Monitor.Wait(mLines, 100);
                }
            }
            if (mCrash != null)
            {
                throw new Exception("The game crashed: " + mCrash);
            }
        }

        private string Dequeue()
        {
            lock (mLines)
            {
                while (mLines.Count == 0)
                {
                    mReaderWaiting = true;
                    Monitor.PulseAll(mLines);
                    Monitor.Wait(mLines);
                }
                mReaderWaiting = false;
                string line = mLines.Dequeue();
                Monitor.PulseAll(mLines);
                return line;
            }
        }

        private void WaitForReader()
        {
            lock (mLines)
            {
                while (!mReaderWaiting && mThread.IsAlive)
                {
                    Monitor.Wait(mLines, 100);
                }
            }
        }

        private void Stop()
        {
            if (mThread.IsAlive && mGame != null)
            {
                mGame.Exit();
                lock (mLines)
                {
                    mLines.Enqueue("");
                    mLines.Enqueue("");
                    Monitor.PulseAll(mLines);
                }
                mThread.Join(5000);
            }
        }

        public void Dispose()
        {
            if (mRemote != null)
            {
                mRemote.Stop();
                try
                {
                    AppDomain.Unload(mDomain);
                }
                catch (CannotUnloadAppDomainException)
                {
                }
                mRemote = null;
            }
        }

        /// <summary>
        /// Standard input of the game: each line is handed over by the test.
        /// </summary>
        private class LineFeed : TextReader
        {
            private readonly GameRun mRun;

            public LineFeed(GameRun run)
            {
                mRun = run;
            }

            public override string ReadLine()
            {
                return mRun.Dequeue();
            }
        }
    }
}
