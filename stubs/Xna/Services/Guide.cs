// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GamerServices.Guide (dialogs on the terminal; the trial stays in force).
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Alert = 3
    }

    /// <summary>
    /// A Guide dialog waiting for its answer, or one that has finished.
    /// </summary>
    internal class GuideAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent mDone = new ManualResetEvent(false);
        private readonly AsyncCallback mCallback;
        private readonly Func<string, object> mAnswer;
        private volatile bool mIsCompleted;

        internal GuideAsyncResult(AsyncCallback callback, object state, Func<string, object> answer)
        {
            mCallback = callback;
            AsyncState = state;
            mAnswer = answer;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return mDone; } }
        public bool CompletedSynchronously { get; private set; }
        public bool IsCompleted { get { return mIsCompleted; } }
        internal object Result { get; private set; }

        /// <summary>
        /// Turns the input line (null at end of input) into the dialog's result, then runs the
        /// callback as XNA does when the player closes the dialog.
        /// </summary>
        internal void Complete(string line, bool synchronously)
        {
            Result = mAnswer(line);
            CompletedSynchronously = synchronously;
            mIsCompleted = true;
            mDone.Set();
            if (mCallback != null)
            {
                mCallback(this);
            }
        }
    }

    /// <summary>
    /// Keyboard-input and message-box dialogs print to standard output and wait for an input line.
    /// Begin* returns at once (the game sets up its own state after the call); the dialog's line is
    /// the next line a pad step would read, so pads never see it, and that step holds nothing.
    /// End* called before then reads the line itself. IsVisible is true while a dialog waits.
    /// </summary>
    public static class Guide
    {
        private static readonly object sLock = new object();
        private static GuideAsyncResult sWaiting;
        private static bool sSimulateTrialMode = true;

        public static bool IsVisible
        {
            get
            {
                lock (sLock)
                {
                    return sWaiting != null;
                }
            }
        }

        /// <summary>
        /// The game is unpaid: only a caller setting SimulateTrialMode to false (a test) ends it.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return sSimulateTrialMode; }
        }

        public static bool SimulateTrialMode
        {
            get { return sSimulateTrialMode; }
            set { sSimulateTrialMode = value; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Guide] Marketplace: nothing was bought; the game stays a trial.");
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("[Guide] Sign in: " + Gamer.SignedInGamers[PlayerIndex.One].Gamertag
                + " is signed in on pad one; no other profile exists.");
        }

        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            Console.WriteLine("[Guide] Game invite: there are no friends to invite.");
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            lock (sLock)
            {
                CheckNotVisible();
                Console.WriteLine("[Guide] " + title);
                Console.WriteLine("[Guide] " + description);
                Console.WriteLine("[Guide] (text: next input line; suggested: " + defaultText + ")");
                sWaiting = new GuideAsyncResult(callback, state, line => line);
                return sWaiting;
            }
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)Finish(result);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            lock (sLock)
            {
                CheckNotVisible();
                List<string> names = new List<string>(buttons);
                Console.WriteLine("[Guide] " + title);
                Console.WriteLine("[Guide] " + text);
                for (int i = 0; i < names.Count; i++)
                {
                    Console.WriteLine("[Guide] " + i + ": " + names[i]);
                }
                sWaiting = new GuideAsyncResult(callback, state, line => ChooseButton(line, names.Count));
                return sWaiting;
            }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(PlayerIndex.One, title, text, buttons, focusButton, icon, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)Finish(result);
        }

        /// <summary>
        /// The one storage device is chosen at once; no input line is used.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            GuideAsyncResult result = new GuideAsyncResult(callback, state, line => new StorageDevice());
            result.Complete(null, true);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)Finish(result);
        }

        /// <summary>
        /// Called by the pad reader when a step would read a line: a waiting dialog takes it.
        /// </summary>
        internal static bool TakeLineForWaitingDialog()
        {
            return TakeLine(null);
        }

        // Reads the line for the waiting dialog (only that one, when given) and completes it
        // outside the lock, so its callback may use the Guide again.
        private static bool TakeLine(GuideAsyncResult only)
        {
            GuideAsyncResult waiting;
            string line;
            lock (sLock)
            {
                waiting = sWaiting;
                if (waiting == null || (only != null && waiting != only))
                {
                    return false;
                }
                line = Terminal.ReadLine();
                sWaiting = null;
            }
            waiting.Complete(line, false);
            return true;
        }

        private static object Finish(IAsyncResult result)
        {
            GuideAsyncResult r = (GuideAsyncResult)result;
            if (!r.IsCompleted)
            {
                TakeLine(r);
                r.AsyncWaitHandle.WaitOne();
            }
            return r.Result;
        }

        private static void CheckNotVisible()
        {
            if (sWaiting != null)
            {
                throw new InvalidOperationException("The Guide is already visible.");
            }
        }

        private static object ChooseButton(string line, int count)
        {
            int index;
            if (line == null || line.Trim().Length == 0)
            {
                return null;
            }
            if (int.TryParse(line.Trim(), out index) && index >= 0 && index < count)
            {
                return (int?)index;
            }
            Console.Error.WriteLine("guide: '" + line + "' is no button number; no choice made");
            return null;
        }
    }
}
