// Stand-in for XNA Game Studio 3.1: the pads and keyboard of Microsoft.Xna.Framework.Input, fed by standard input.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// One input line is one logic step. It names what is held during that step:
    /// Buttons names (A, Start, DPadDown, LeftShoulder, LeftThumbstickUp ...; a thumbstick name
    /// pushes that stick fully that way), LeftTrigger / RightTrigger (pulled fully), Keys names
    /// written Key.Tab; a prefix 2: to 4: addresses pads two to four. An empty line holds nothing,
    /// "wait N" holds nothing for N steps, and after the end of input nothing is held.
    ///
    /// A step starts when pad one's state is asked for and pad one has already been given the
    /// current line, or when the keyboard is asked for and has already been given it. So each
    /// line serves one request for pad one and one for the keyboard, in either order. (The game
    /// asks from its update thread, which runs alongside the frame loop, so the frame number is
    /// not used to tell steps apart.) While a Guide dialog waits, the line a step would read goes
    /// to the dialog and the step holds nothing.
    /// </summary>
    internal static class TerminalInput
    {
        private static readonly object sLock = new object();
        private static readonly GamePadState[] sPads = new GamePadState[4];
        private static KeyboardState sKeys = new KeyboardState();
        private static bool sPadOneTaken = true;
        private static bool sKeysTaken = true;
        private static int sWaitLeft;
        private static int sPacketNumber;

        static TerminalInput()
        {
            for (int i = 0; i < sPads.Length; i++)
            {
                sPads[i] = new GamePadState(Vector2.Zero, Vector2.Zero, 0.0f, 0.0f);
            }
        }

        internal static GamePadState GetPad(int index)
        {
            lock (sLock)
            {
                if (index == 0)
                {
                    if (sPadOneTaken)
                    {
                        NextStep();
                    }
                    sPadOneTaken = true;
                }
                return sPads[index];
            }
        }

        internal static KeyboardState GetKeys()
        {
            lock (sLock)
            {
                if (sKeysTaken)
                {
                    NextStep();
                }
                sKeysTaken = true;
                return sKeys;
            }
        }

        private static void NextStep()
        {
            sPadOneTaken = false;
            sKeysTaken = false;
            sPacketNumber++;

            string line = null;
            if (sWaitLeft > 0)
            {
                sWaitLeft--;
            }
            else if (!Guide.TakeLineForWaitingDialog())
            {
                line = Terminal.ReadLine();
            }
            Parse(line);
        }

        private static void Parse(string line)
        {
            Vector2[] left = new Vector2[4];
            Vector2[] right = new Vector2[4];
            float[] leftTrigger = new float[4];
            float[] rightTrigger = new float[4];
            Buttons[] buttons = new Buttons[4];
            List<Keys> keys = new List<Keys>();

            string[] words = (line ?? "").Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int wait;
            if (words.Length == 2 && words[0] == "wait" && int.TryParse(words[1], out wait) && wait >= 0)
            {
                sWaitLeft = Math.Max(wait - 1, 0);
                words = new string[0];
            }

            foreach (string word in words)
            {
                int pad = 0;
                string name = word;
                if (name.Length > 2 && name[1] == ':' && name[0] >= '2' && name[0] <= '4')
                {
                    pad = name[0] - '1';
                    name = name.Substring(2);
                }

                if (pad == 0 && name.StartsWith("Key.", StringComparison.Ordinal))
                {
                    Keys key;
                    if (ParseName(name.Substring(4), out key))
                    {
                        keys.Add(key);
                        continue;
                    }
                }
                else
                {
                    Buttons button;
                    if (ParseName(name, out button))
                    {
                        buttons[pad] |= button;
                        switch (button)
                        {
                            case Buttons.LeftThumbstickUp: left[pad].Y = 1.0f; break;
                            case Buttons.LeftThumbstickDown: left[pad].Y = -1.0f; break;
                            case Buttons.LeftThumbstickLeft: left[pad].X = -1.0f; break;
                            case Buttons.LeftThumbstickRight: left[pad].X = 1.0f; break;
                            case Buttons.RightThumbstickUp: right[pad].Y = 1.0f; break;
                            case Buttons.RightThumbstickDown: right[pad].Y = -1.0f; break;
                            case Buttons.RightThumbstickLeft: right[pad].X = -1.0f; break;
                            case Buttons.RightThumbstickRight: right[pad].X = 1.0f; break;
                            case Buttons.LeftTrigger: leftTrigger[pad] = 1.0f; break;
                            case Buttons.RightTrigger: rightTrigger[pad] = 1.0f; break;
                        }
                        continue;
                    }
                }
                Console.Error.WriteLine("input: unknown word '" + word + "' ignored");
            }

            for (int i = 0; i < sPads.Length; i++)
            {
                sPads[i] = new GamePadState(left[i], right[i], leftTrigger[i], rightTrigger[i], buttons[i], sPacketNumber);
            }
            sKeys = new KeyboardState(keys.ToArray());
        }

        // Only a single defined name counts (no numbers, no comma lists).
        private static bool ParseName<T>(string name, out T value) where T : struct
        {
            value = default(T);
            if (name.Length == 0 || !char.IsLetter(name[0]) || name.IndexOf(',') >= 0 || !Enum.IsDefined(typeof(T), name))
            {
                return false;
            }
            value = (T)Enum.Parse(typeof(T), name);
            return true;
        }
    }
}
