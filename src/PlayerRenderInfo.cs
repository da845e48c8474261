/*
 * Holds what one player needs to be drawn in a frame: stick, skin tone, shirt texture, world
 * matrix, strip and bone transforms. PopulateFromPlayer fills it from a Player. On a network
 * client, while the current menu screen is hidden and the player is not on the bench, it also
 * blends the player's simulated and previous states, moves both forward, and updates the animation
 * player from the blended matrix. Copy and Interpolate duplicate or blend instances that are
 * already filled.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Lacrosse
{
    /// <summary>
    /// Noddy class to contain player model render info.
    /// </summary>
    public class PlayerRenderInfo
    {
        /// <summary>
        /// Static, so it affects every player; when false, the network blend snaps straight to
        /// SimState.
        /// </summary>
        public static bool EnableSmoothing = true;

        public int SkinToneIndex;       // Tone of skin
        public int StickIndex;          // 0 = short stick, 1 = long stick, 2 = goalie
        public Texture2D ShirtTex;      // Texture of shirt (numbers)

        public Matrix PRILocation;

        /// <summary>
        /// Copy and PopulateFromPlayer copy from index 0 into these 38 slots, so a source array
        /// must not be longer.
        /// </summary>
        public Matrix[] SkinTransforms = new Matrix[38];

        public Strip Strip; // Colour of team strip

        public void Copy(PlayerRenderInfo ToCopy)
        {
            this.StickIndex = ToCopy.StickIndex;
            this.SkinToneIndex = ToCopy.SkinToneIndex;
            this.ShirtTex = ToCopy.ShirtTex;
            this.PRILocation = ToCopy.PRILocation;
            this.Strip = ToCopy.Strip;
            ToCopy.SkinTransforms.CopyTo(this.SkinTransforms, 0);
        }

        /// <summary>
        /// Matrices are blended element by element, so Interp 0 gives A and 1 gives B; the other
        /// fields always come from A.
        /// </summary>
        public void Interpolate(PlayerRenderInfo A, PlayerRenderInfo B, float Interp)
        {
            this.StickIndex = A.StickIndex;
            this.SkinToneIndex = A.SkinToneIndex;
            this.ShirtTex = A.ShirtTex;
            Matrix.Lerp(ref A.PRILocation, ref B.PRILocation, Interp, out this.PRILocation);
            this.Strip = A.Strip;

            for (int k = 0; k < this.SkinTransforms.Length; k++)
            {
                Matrix.Lerp(ref A.SkinTransforms[k], ref B.SkinTransforms[k], Interp, out this.SkinTransforms[k]);
            }

        }

        public void PopulateFromPlayer(Player P, bool OnBench)
        {
            this.StickIndex = 0;
            // The keeper test comes first, so a keeper gets stick 2 even when LongStick is set.
            if (P.mRole == Formation.ePlayerRoles.GoalKeeper)
            {
                StickIndex = 2;
            }
            else if (P.LongStick)
            {
                this.StickIndex = 1;
            }
            this.SkinToneIndex = P.Info.mSkinToneIndex;
            this.ShirtTex = P.mShirtNumTex;
            this.PRILocation = P.GetLocation();

            if (Game.GameMan.NetworkGame && Game.MenuMan.CurrentScreen.IsHidden && !Game.GameMan.GameNet.IAmServer && !OnBench)
            {
                float SmoothStep = 0.3f;
                if (P.mPlayerControlled == -1)
                {
                    SmoothStep = 0.18f;
                }
                // CurrentSmoothing is the weight of PreviousState and falls each frame. From 1 it
                // takes four frames at 0.3 (0.7, 0.4, 0.1, 0) or six at 0.18 when
                // mPlayerControlled is -1.
                P.CurrentSmoothing -= SmoothStep;

                if (P.CurrentSmoothing < 0)
                {
                    P.CurrentSmoothing = 0;
                }

                if (EnableSmoothing == false)
                {
                    P.CurrentSmoothing = 0;
                }

                

                float FRot = MathHelper.Lerp(P.SimState.Rot, P.PreviousState.Rot, P.CurrentSmoothing);
                P.DisplayState.Rot = FRot;
                // A pure Z rotation has zero translation, so the position is added next.
                this.PRILocation = Matrix.CreateRotationZ(FRot);

                if (Game.GameMan.GameNet.ApplyPlayerSmoothing == false)
                {
                    this.PRILocation.Translation = Vector3.Lerp(P.SimState.Pos, P.PreviousState.Pos, P.CurrentSmoothing);
                }
                else
                {
                    // RenderPositions is a ring buffer written at RPI; the drawn position is the
                    // mean of all its entries.
                    P.RenderPositions[P.RPI++] = Vector3.Lerp(P.SimState.Pos, P.PreviousState.Pos, P.CurrentSmoothing);
                    if (P.RPI == P.RenderPositions.Length)
                    {
                        P.RPI = 0;
                    }

                    for (int k = 0; k<P.RenderPositions.Length; k++)
                    {
                        this.PRILocation.Translation += P.RenderPositions[k];
                    }

                    this.PRILocation.Translation = this.PRILocation.Translation / (float)P.RenderPositions.Length;
                }
                P.DisplayState.Pos = this.PRILocation.Translation;


                P.DisplayState.Vel = Vector3.Lerp(P.SimState.Vel, P.PreviousState.Vel, P.CurrentSmoothing);
                // Both states move forward by their velocity over this frame, so players keep
                // moving between network updates.
                P.SimState.Pos +=  P.SimState.Vel * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                P.PreviousState.Pos += P.PreviousState.Vel * (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;


                Matrix TransformationMatrix = new Matrix();
                // X and Y scale by 8 times weight, Z by 8 times height over 1.8: a height of 1.8
                // gives a Z scale of 8.
                Matrix ScaleMatrix = Matrix.CreateScale(8.0f * P.Info.mWeight, 8.0f * P.Info.mWeight, 8.0f * P.Info.mHeight / 1.8f);
                Matrix.Multiply(ref ScaleMatrix, ref this.PRILocation, out TransformationMatrix);

                // Turns the model half a turn about Z before the scale and location are applied.
                Matrix OrientationMatrix = Matrix.CreateRotationZ((float)Math.PI);
                Matrix.Multiply(ref OrientationMatrix, ref TransformationMatrix, out TransformationMatrix);

                P.mAnimationPlayer.Update(ref TransformationMatrix);
            }
            this.Strip = P.S;
            // Outside the network branch the animation player is not updated here, so whatever
            // transforms it already holds are copied.
            P.mAnimationPlayer.GetSkinTransforms().CopyTo(this.SkinTransforms, 0);

        }
    }
}
