/*
 * Places a 3D camera for a lacrosse match and updates its position (mPos), aim point (mTarget) and
 * up vector (mUp) every frame. Update chooses one behaviour per frame: no change while a menu
 * screen is visible, a replay chase view, a pad-driven free-fly view, a slow orbit at full time,
 * or the normal follow view. The follow view eases the target toward the ball and keeps the camera
 * at a fixed offset from it. That path reads mCameraOffset and mCameraUp, so SetCameraOffsets,
 * which Init calls, must run before it. Game.GameSettings.CameraMode indexes the matching arrays
 * of names, offsets and side-on flags.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Lacrosse
{
    public class Camera
    {
        /// <summary>
        /// Its X and Y are subtracted from the target, and its Z is used directly as the camera
        /// height.
        /// </summary>
        public Vector3 mCameraOffset = new Vector3();
        Vector3 mCameraUp = new Vector3();
        /// <summary>
        /// Horizontal offset used only by the replay view; it is kept between frames and eased
        /// toward a point 16 units from the target.
        /// </summary>
        Vector3 mReplayCameraOffset = new Vector3();

        public Vector3 mTarget;

        /// <summary>
        /// Per-second velocity of the eased target, updated only by the normal follow path.
        /// </summary>
        public Vector3 Vel;

        /// <summary>
        /// Use this to detect replay camera cut
        /// </summary>
        public bool CutCamera;

        public Vector3 mFreePos = new Vector3(0, 0, 3);
        public Vector3 mFreeDir = new Vector3(0, 1, 0);

        /// <summary>
        /// Fraction of the remaining gap the target closes per 60 Hz frame; a 10-unit gap closes
        /// 0.5 in one frame.
        /// </summary>
        float CatchUp = 0.05f;

        /// <summary>
        /// Matches CameraOffsets and CameraNames entry for entry; the true entries use a Z-up
        /// vector and skip the extra height added off the pitch edges.
        /// </summary>
        public bool[] SideOnCamera = new bool[] { false, false, false, false, true, true };

        string[] CameraNames = new String[] { 
            "Overhead",
            "Classic" ,
            "Action",
            "Field",
            "Side On",
            "Broad Cast"
        };

        /// <summary>
        /// Each entry holds the X/Y distance behind the target and the camera's height.
        /// </summary>
        Vector3[] CameraOffsets = new Vector3[] {
            new Vector3(0, 14.0f, 15), //overhead
            new Vector3(0, 17.0f, 8.5f), //classic
            new Vector3(0, 15.15f, 6.0f), //action
            new Vector3(0, 10.86f, 4.31f), //field
            new Vector3(-17, 0.0f, 12.12f), //side camera
            new Vector3(-17, 6.24f, 12.45f) //broadcast
      };
        public enum CameraMode
        {
            Normal,
            Free,
        };
        public Vector3 mPos;
        public Vector3 mUp;
        public CameraMode mMode;

        public void SetCameraOffsets()
        {
            // Out-of-range modes fall back to 0 before any array is indexed, so the check below
            // always passes.
            if (Game.GameSettings.CameraMode >= CameraOffsets.Length)
            {
                Game.GameSettings.CameraMode = 0;
            }
            if (Game.GameSettings.CameraMode < 0)
            {
                Game.GameSettings.CameraMode = 0;
            }

            if (Game.GameSettings.CameraMode < CameraOffsets.Length)
            {
                if (Game.GameMan.CameraFlipped())
                {
                    // Flipping negates X and Y to view from the opposite side, then restores Z so
                    // the height stays positive; Classic (0,17,8.5) becomes (0,-17,8.5).
                    mCameraOffset = -CameraOffsets[Game.GameSettings.CameraMode];
                    mCameraOffset.Z = -mCameraOffset.Z;
                }
                else
                {
                    mCameraOffset = CameraOffsets[Game.GameSettings.CameraMode];
                }
            }
           
            // Side-on views use world Z as up; the others use ±Y, following the flip.
            if (SideOnCamera[Game.GameSettings.CameraMode])
            {
                mCameraUp.X = 0;
                mCameraUp.Y = 0;
                mCameraUp.Z = 1;
            }
            else
            {

                if (Game.GameMan.CameraFlipped())
                {
                    mCameraUp.X = 0;
                    mCameraUp.Y = -1;
                    mCameraUp.Z = 0;
                }
                else
                {
                    mCameraUp.X = 0;
                    mCameraUp.Y = 1;
                    mCameraUp.Z = 0;
                }
            }
        }

        public String GetCameraName()
        {
            // Only the upper bound is checked here; a reset is also saved to the settings.
            if (Game.GameSettings.CameraMode >= CameraNames.Length)
            {
                Game.GameSettings.CameraMode = 0;
                Game.GameSettings.Save();
            }
            return CameraNames[Game.GameSettings.CameraMode];
        }

        public void Init()
        {
            SetCameraOffsets();
            mTarget = new Vector3();
            // Starts the aim point at ground level at the pitch centre and places the camera with
            // the same formula Update uses.
            mTarget.X = 0.5f * Game.PitchRend.WorldDims.X;
            mTarget.Y = 0.5f * Game.PitchRend.WorldDims.Y;
            mTarget.Z = 0;
            mPos.X = mTarget.X - mCameraOffset.X;
            mPos.Y = mTarget.Y - mCameraOffset.Y;
            mPos.Z = mCameraOffset.Z;
        }

        public void SetCamera()
        {
            mTarget = Game.GameMan.MatchBall.mPos;
            mMode = CameraMode.Normal;
        }

        public void SetCamForFE1()
        {
            // Fixed front-end view at height 2, looking along +Y.
            mPos = new Vector3(0, 0, 2);
            mTarget = new Vector3(0, 5.0f, 1.5f);
            mUp = new Vector3(0, 0, 1);
        }
        public void UpdateFullTimeCamera()
        {
            // The aim point circles the centre spot at radius 20 and height 9, while the camera
            // sits at height 8 above the centre spot. FullTimeRot advances 0.2 rad per second, so
            // one turn takes about 31 seconds.
            Vector3 BacTarg = Game.PitchRend.CentreSpot;
            BacTarg.Z = 9;
            FullTimeRot += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds * 0.2f;
            BacTarg.X += 20f * (float)Math.Sin(FullTimeRot - Math.PI);
            BacTarg.Y += 20f * (float)Math.Cos(FullTimeRot - Math.PI);

            float ElapsedTime = (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds / 16.6666f;
            if (ElapsedTime < 0.05f)
                ElapsedTime = 0.05f;
            if (ElapsedTime > 4.0f)
                ElapsedTime = 4.0f;

            mUp = new Vector3(0, 0, 1);
            GameManager.SafeNormalize(ref mUp);
            mTarget = BacTarg;
            Vector3 Pos = Game.PitchRend.CentreSpot;
            Pos.Z = 8;
            mPos = Pos;
        }

        public float FullTimeRot;
        public void UpdateFreeFlyCamera()
        {
            mUp.X = 0;
            mUp.Y = 0;
            mUp.Z = 1;

            // Builds a basis from the view direction and world Z; right and UpDir serve as the
            // pitch and yaw axes.
            Vector3 right = Vector3.Cross(mFreeDir, mUp);
            GameManager.SafeNormalize(ref right);
            Vector3 UpDir = Vector3.Cross(right, mFreeDir);
            GameManager.SafeNormalize(ref UpDir);
            
            Matrix rotMat = Matrix.Identity;
            for (int i = 0; i < Game.CurrentPadState.Length; i++)
            {
                // Only pads whose controller has Team -1 steer this camera.
                if (Game.GameMan.Controllers[i].Team == -1)
                {

                    if (Game.CurrentPadState[i].Buttons.LeftShoulder == ButtonState.Released)
                    {
                        mFreePos += Game.CurrentPadState[i].ThumbSticks.Left.Y * mFreeDir * 0.1f;
                        // The right stick has a 0.2 deadzone and turns the view at most 0.01 rad
                        // per frame.
                        if (Math.Abs(Game.CurrentPadState[i].ThumbSticks.Right.Y) > 0.2f)
                        {
                            rotMat = Matrix.CreateFromAxisAngle(right, -Game.CurrentPadState[i].ThumbSticks.Right.Y * 0.01f);
                            mFreeDir = Vector3.Transform(mFreeDir, rotMat);
                        }
                        if (Math.Abs(Game.CurrentPadState[i].ThumbSticks.Right.X) > 0.2f)
                        {
                            rotMat = Matrix.CreateFromAxisAngle(UpDir, -Game.CurrentPadState[i].ThumbSticks.Right.X * 0.01f);
                            mFreeDir = Vector3.Transform(mFreeDir, rotMat);
                        }
                        mFreePos += right * Game.CurrentPadState[i].ThumbSticks.Left.X * 0.1f;
                    }
                    else
                    {
                        // While the left shoulder is held, the left stick rotates the renderer's
                        // light direction instead of moving the camera.
                        rotMat = Matrix.CreateRotationZ(Game.CurrentPadState[i].ThumbSticks.Left.X * 0.05f);
                        Game.GameRenderer.LightDir = Vector4.Transform(Game.GameRenderer.LightDir, rotMat);
                        rotMat = Matrix.CreateRotationX(Game.CurrentPadState[i].ThumbSticks.Left.Y * 0.05f);
                        Game.GameRenderer.LightDir = Vector4.Transform(Game.GameRenderer.LightDir, rotMat);
                    }
                }
            }

            mPos = mFreePos;
            mTarget = mFreePos + mFreeDir;
        }

        private void UpdateReplayCamera()
        {
            mUp = new Vector3(0, 0, 1);
            // The replay view aims at the ball's rendered position, fixed at height 1.5.
            Vector3 desTarg = Game.GameMan.MatchBall.mRenderPos;
            desTarg.Z = 1.5f;
            // Converts frame time into 60 Hz frames, clamped to 0.05–4 so that a stall cannot
            // overshoot; a 33.3 ms frame gives 2, which closes 10% of the gap.
            float ElapsedTime = (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds / 16.6666f;
            if (ElapsedTime < 0.05f)
                ElapsedTime = 0.05f;
            if (ElapsedTime > 4.0f)
                ElapsedTime = 4.0f;
            
            mTarget += ElapsedTime *CatchUp * (desTarg - mTarget);
            // CutCamera snaps instead of easing; Update clears it right after this call, so the
            // snap applies for one frame.
            if (CutCamera)
                mTarget = desTarg;

            Vector3 camOff;
            camOff = new Vector3();
            
            // The offset is 16 units along the direction (target X, half pitch width minus target
            // Y); a target at (10, half width) gives rot 0 and an offset of (16,0,0).
            float XDel = mTarget.X;
            float YDel = (Game.PitchRend.WorldDims.Y * 0.5f) - mTarget.Y;
            float rot = (float)Math.Atan2(YDel, XDel);
            camOff.X = (float)(16 * Math.Cos(rot));
            camOff.Y = (float)(16 * Math.Sin(rot));
            camOff.Z = 0;
            

            // The offset eases at a quarter of the target's rate, so the orbit turns more slowly
            // than the aim moves.
            mReplayCameraOffset += ElapsedTime *0.25f * CatchUp * (camOff - mReplayCameraOffset);
            if (CutCamera)
                mReplayCameraOffset = camOff;

            mPos.X = mTarget.X + mReplayCameraOffset.X;
            mPos.Y = mTarget.Y + mReplayCameraOffset.Y;
            mPos.Z = 8.5f;

            // In the last 10 units of the pitch length, the camera rises one unit per unit of
            // depth.
            if (mTarget.X > Game.PitchRend.WorldDims.X - 10)
            {
                mPos.Z += (mTarget.X - (Game.PitchRend.WorldDims.X - 10));
            }
        }

        public void Update()
        {
            // No camera update happens while a menu screen is showing.
            if (!Game.MenuMan.CurrentScreen.IsHidden)
                return;
            if (Game.GameMan.ReplayActive)
            {
                UpdateReplayCamera();
                CutCamera = false;
                return;
            }
            if (mMode == CameraMode.Free)
                { UpdateFreeFlyCamera(); CutCamera = false; return; }

            if (Game.GameMan.GameState == GameManager.eGameState.FullTime)
            {
                UpdateFullTimeCamera();
                return;
            }
            mUp = mCameraUp;
            Vector3 lastPos;
            lastPos = mTarget;
            // Follows the ball's predicted position at index 5, except for network clients, which
            // use the rendered position. Scaling Z by 0.3 keeps ball height from moving the aim
            // much.
            Vector3 desTarg = Game.GameMan.MatchBall.mPredictedPositions[5];
            if(Game.GameMan.NetworkGame && !Game.GameMan.GameNet.IAmServer)
                desTarg = Game.GameMan.MatchBall.mRenderPos;
            desTarg.Z = desTarg.Z * 0.3f;
            float ElapsedTime ;
            Vector3 deltaTarg;
            float Dist;
            ElapsedTime = (float)Game.CurrentGameTime.ElapsedGameTime.TotalMilliseconds / 16.6666f;
            if (ElapsedTime < 0.05f)
                ElapsedTime = 0.05f;
            if (ElapsedTime > 4.0f)
                ElapsedTime = 4.0f;

            mTarget += ElapsedTime * CatchUp * (desTarg - mTarget);
            deltaTarg = mTarget -lastPos;
            // Divides by real seconds, not by the clamped frame count.
            Vel.X = (deltaTarg.X) / (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            Vel.Y = (deltaTarg.Y) / (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            Vel.Z = (deltaTarg.Z) / (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            mPos.X = mTarget.X - mCameraOffset.X;
            mPos.Y = mTarget.Y - mCameraOffset.Y;
            mPos.Z = mCameraOffset.Z;

            // Non-side-on views rise by the square root of the camera's distance beyond either Y
            // edge, capped at 16; mPos.Y of -4 adds 2.
            if (!SideOnCamera[Game.GameSettings.CameraMode])
            {
                if (mPos.Y < 0)
                {
                    mPos.Z += (float)Math.Sqrt(-mPos.Y);
                }
                else if (mPos.Y > Game.PitchRend.WorldDims.Y)
                {
                    Dist = mPos.Y - Game.PitchRend.WorldDims.Y;
                    mPos.Z += (float)Math.Sqrt(Dist);
                }

                if (mPos.Z > 16)
                    mPos.Z = 16;
            }
            // Every follow mode keeps the camera at least 5 units above the target.
            if (mPos.Z - mTarget.Z < 5)
                mPos.Z = mTarget.Z + 5;
        }

    }
}
