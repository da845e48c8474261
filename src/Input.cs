using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Lacrosse
{
    /// <summary>
    /// One controller's match input for a frame: the two sticks and one bit per button. It is
    /// what the network sends for a remote gamer (two half vectors and a ushort), so a remote
    /// pad and a local pad look the same to Player.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// Bits of ButState. Player tests the raw values: 1 is the action button (face-off
        /// draw, check, set piece, skips the stats), 2/4/8 the moves, 1024 the keeper save,
        /// 4096 cut to crease (held: dive shot), 8192 pick, 16384 sprint, 32768 pass.
        /// </summary>
        private const ushort ButA = 1;
        private const ushort ButB = 2;
        private const ushort ButX = 4;
        private const ushort ButY = 8;
        private const ushort ButStart = 16;
        private const ushort ButBack = 32;
        private const ushort ButDPadUp = 64;
        private const ushort ButDPadDown = 128;
        private const ushort ButDPadLeft = 256;
        private const ushort ButDPadRight = 512;
        private const ushort ButLeftStick = 1024;
        private const ushort ButRightStick = 2048;
        private const ushort ButLeftShoulder = 4096;
        private const ushort ButRightShoulder = 8192;
        private const ushort ButLeftTrigger = 16384;
        private const ushort ButRightTrigger = 32768;

        /// <summary>
        /// Triggers are analog; as in the menus, they count as pressed above 0.5.
        /// </summary>
        private const float TriggerPressed = 0.5f;

        public Vector2 MoveVec;
        public Vector2 ThrowVec;
        public ushort ButState;

        /// <summary>
        /// Left stick moves, right stick throws. The pad's own dead zone has already been applied
        /// by GamePad.GetState.
        /// </summary>
        public void UpdateStateFromPad(GamePadState Pad)
        {
            MoveVec = Pad.ThumbSticks.Left;
            ThrowVec = Pad.ThumbSticks.Right;

            int Bits = 0;
            if (Pad.Buttons.A == ButtonState.Pressed) Bits |= ButA;
            if (Pad.Buttons.B == ButtonState.Pressed) Bits |= ButB;
            if (Pad.Buttons.X == ButtonState.Pressed) Bits |= ButX;
            if (Pad.Buttons.Y == ButtonState.Pressed) Bits |= ButY;
            if (Pad.Buttons.Start == ButtonState.Pressed) Bits |= ButStart;
            if (Pad.Buttons.Back == ButtonState.Pressed) Bits |= ButBack;
            if (Pad.DPad.Up == ButtonState.Pressed) Bits |= ButDPadUp;
            if (Pad.DPad.Down == ButtonState.Pressed) Bits |= ButDPadDown;
            if (Pad.DPad.Left == ButtonState.Pressed) Bits |= ButDPadLeft;
            if (Pad.DPad.Right == ButtonState.Pressed) Bits |= ButDPadRight;
            if (Pad.Buttons.LeftStick == ButtonState.Pressed) Bits |= ButLeftStick;
            if (Pad.Buttons.RightStick == ButtonState.Pressed) Bits |= ButRightStick;
            if (Pad.Buttons.LeftShoulder == ButtonState.Pressed) Bits |= ButLeftShoulder;
            if (Pad.Buttons.RightShoulder == ButtonState.Pressed) Bits |= ButRightShoulder;
            if (Pad.Triggers.Left > TriggerPressed) Bits |= ButLeftTrigger;
            if (Pad.Triggers.Right > TriggerPressed) Bits |= ButRightTrigger;
            ButState = (ushort)Bits;
        }

        /// <summary>
        /// Keeps last frame's state, so Player can find fresh presses.
        /// </summary>
        public void CopyFrom(Input From)
        {
            MoveVec = From.MoveVec;
            ThrowVec = From.ThrowVec;
            ButState = From.ButState;
        }
    }
}
