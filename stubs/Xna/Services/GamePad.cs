// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Input pads (read from the terminal, see TerminalInput).
using System;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        LeftStick = 64,
        RightStick = 128,
        LeftShoulder = 256,
        RightShoulder = 512,
        BigButton = 2048,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = 32768,
        LeftThumbstickLeft = 2097152,
        RightTrigger = 4194304,
        LeftTrigger = 8388608,
        RightThumbstickUp = 16777216,
        RightThumbstickDown = 33554432,
        RightThumbstickRight = 67108864,
        RightThumbstickLeft = 134217728,
        LeftThumbstickUp = 268435456,
        LeftThumbstickDown = 536870912,
        LeftThumbstickRight = 1073741824
    }

    public enum ButtonState
    {
        Released = 0,
        Pressed = 1
    }

    public struct GamePadButtons
    {
        private Buttons mButtons;

        public GamePadButtons(Buttons buttons)
        {
            mButtons = buttons;
        }

        public ButtonState A { get { return Get(Buttons.A); } }
        public ButtonState B { get { return Get(Buttons.B); } }
        public ButtonState X { get { return Get(Buttons.X); } }
        public ButtonState Y { get { return Get(Buttons.Y); } }
        public ButtonState Back { get { return Get(Buttons.Back); } }
        public ButtonState Start { get { return Get(Buttons.Start); } }
        public ButtonState BigButton { get { return Get(Buttons.BigButton); } }
        public ButtonState LeftShoulder { get { return Get(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Get(Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return Get(Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Get(Buttons.RightStick); } }

        private ButtonState Get(Buttons button)
        {
            return (mButtons & button) == button ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public struct GamePadDPad
    {
        private ButtonState mUp, mDown, mLeft, mRight;

        public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue)
        {
            mUp = upValue;
            mDown = downValue;
            mLeft = leftValue;
            mRight = rightValue;
        }

        public ButtonState Up { get { return mUp; } }
        public ButtonState Down { get { return mDown; } }
        public ButtonState Left { get { return mLeft; } }
        public ButtonState Right { get { return mRight; } }
    }

    public struct GamePadThumbSticks
    {
        private Vector2 mLeft, mRight;

        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick)
        {
            mLeft = Clamp(leftThumbstick);
            mRight = Clamp(rightThumbstick);
        }

        public Vector2 Left { get { return mLeft; } }
        public Vector2 Right { get { return mRight; } }

        // A stick moves inside the unit circle.
        private static Vector2 Clamp(Vector2 stick)
        {
            float length = stick.Length();
            if (length > 1.0f)
            {
                return new Vector2(stick.X / length, stick.Y / length);
            }
            return stick;
        }
    }

    public struct GamePadTriggers
    {
        private float mLeft, mRight;

        public GamePadTriggers(float leftTrigger, float rightTrigger)
        {
            mLeft = Math.Max(0.0f, Math.Min(1.0f, leftTrigger));
            mRight = Math.Max(0.0f, Math.Min(1.0f, rightTrigger));
        }

        public float Left { get { return mLeft; } }
        public float Right { get { return mRight; } }
    }

    public struct GamePadState
    {
        private Buttons mButtons;
        private GamePadThumbSticks mThumbSticks;
        private GamePadTriggers mTriggers;
        private bool mIsConnected;
        private int mPacketNumber;

        public GamePadState(GamePadThumbSticks thumbSticks, GamePadTriggers triggers, GamePadButtons buttons, GamePadDPad dPad)
        {
            mThumbSticks = thumbSticks;
            mTriggers = triggers;
            mButtons = 0;
            if (buttons.A == ButtonState.Pressed) mButtons |= Input.Buttons.A;
            if (buttons.B == ButtonState.Pressed) mButtons |= Input.Buttons.B;
            if (buttons.X == ButtonState.Pressed) mButtons |= Input.Buttons.X;
            if (buttons.Y == ButtonState.Pressed) mButtons |= Input.Buttons.Y;
            if (buttons.Back == ButtonState.Pressed) mButtons |= Input.Buttons.Back;
            if (buttons.Start == ButtonState.Pressed) mButtons |= Input.Buttons.Start;
            if (buttons.BigButton == ButtonState.Pressed) mButtons |= Input.Buttons.BigButton;
            if (buttons.LeftShoulder == ButtonState.Pressed) mButtons |= Input.Buttons.LeftShoulder;
            if (buttons.RightShoulder == ButtonState.Pressed) mButtons |= Input.Buttons.RightShoulder;
            if (buttons.LeftStick == ButtonState.Pressed) mButtons |= Input.Buttons.LeftStick;
            if (buttons.RightStick == ButtonState.Pressed) mButtons |= Input.Buttons.RightStick;
            if (dPad.Up == ButtonState.Pressed) mButtons |= Input.Buttons.DPadUp;
            if (dPad.Down == ButtonState.Pressed) mButtons |= Input.Buttons.DPadDown;
            if (dPad.Left == ButtonState.Pressed) mButtons |= Input.Buttons.DPadLeft;
            if (dPad.Right == ButtonState.Pressed) mButtons |= Input.Buttons.DPadRight;
            mIsConnected = true;
            mPacketNumber = 0;
        }

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
        {
            mThumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            mTriggers = new GamePadTriggers(leftTrigger, rightTrigger);
            mButtons = 0;
            if (buttons != null)
            {
                foreach (Buttons b in buttons)
                {
                    mButtons |= b;
                }
            }
            mIsConnected = true;
            mPacketNumber = 0;
        }

        internal GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, Buttons buttons, int packetNumber)
            : this(leftThumbStick, rightThumbStick, leftTrigger, rightTrigger, buttons)
        {
            mPacketNumber = packetNumber;
        }

        public bool IsConnected { get { return mIsConnected; } }
        public int PacketNumber { get { return mPacketNumber; } }
        public GamePadButtons Buttons { get { return new GamePadButtons(mButtons); } }
        public GamePadThumbSticks ThumbSticks { get { return mThumbSticks; } }
        public GamePadTriggers Triggers { get { return mTriggers; } }

        public GamePadDPad DPad
        {
            get
            {
                return new GamePadDPad(Get(Input.Buttons.DPadUp), Get(Input.Buttons.DPadDown),
                    Get(Input.Buttons.DPadLeft), Get(Input.Buttons.DPadRight));
            }
        }

        public bool IsButtonDown(Buttons button)
        {
            return (mButtons & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return (mButtons & button) != button;
        }

        private ButtonState Get(Buttons button)
        {
            return (mButtons & button) == button ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public static class GamePad
    {
        private static readonly float[] sLeftMotor = new float[4];
        private static readonly float[] sRightMotor = new float[4];

        /// <summary>
        /// Pad one's state for this step is the next line of standard input (see TerminalInput).
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return TerminalInput.GetPad((int)playerIndex);
        }

        /// <summary>
        /// There are no motors; the speeds are kept.
        /// </summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            int i = (int)playerIndex;
            lock (sLeftMotor)
            {
                sLeftMotor[i] = Math.Max(0.0f, Math.Min(1.0f, leftMotor));
                sRightMotor[i] = Math.Max(0.0f, Math.Min(1.0f, rightMotor));
            }
            return true;
        }
    }
}
