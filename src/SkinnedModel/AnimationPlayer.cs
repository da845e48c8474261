using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays a main clip, cross-fading from the previous pose when asked, with an optional overlay
    /// clip blended over the bones it animates, and works out the bone, world and skin transforms
    /// of the skeleton.
    /// </summary>
    public class AnimationPlayer
    {
        const float DefaultFadeTime = 0.2f;
        const float OverlayBlendTime = 0.15f;

        static readonly Random mRandom = new Random(1);

        SkinningData mSkinningData;
        Matrix[] mBoneTransforms;
        Matrix[] mWorldTransforms;
        Matrix[] mSkinTransforms;
        Matrix[] mBlendFromPose;
        Matrix[] mSamplePose;
        bool[] mSampleKeyed;
        Keyframe[] mKeyBefore;
        Keyframe[] mKeyAfter;

        /// <summary>The main clip being played; null until the first StartClip.</summary>
        public ClipState current;

        public AnimationPlayer(SkinningData skinningData)
        {
            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            mSkinningData = skinningData;
            int count = skinningData.BindPose.Count;
            mBoneTransforms = new Matrix[count];
            mWorldTransforms = new Matrix[count];
            mSkinTransforms = new Matrix[count];
            mBlendFromPose = new Matrix[count];
            mSamplePose = new Matrix[count];
            mSampleKeyed = new bool[count];
            mKeyBefore = new Keyframe[count];
            mKeyAfter = new Keyframe[count];
            skinningData.BindPose.CopyTo(mBoneTransforms, 0);
            FadeOverTime = DefaultFadeTime;
            Matrix root = Matrix.Identity;
            Update(ref root);
        }

        /// <summary>The overlay being played, null when there is none.</summary>
        public ClipState Overlay { get; private set; }

        public AnimationClip CurrentClip
        {
            get { return current == null ? null : current.ClipValue; }
        }

        public TimeSpan CurrentTime
        {
            get { return current == null ? TimeSpan.Zero : current.TimeValue; }
        }

        public AnimationClip CurrentOverlay
        {
            get { return Overlay == null ? null : Overlay.ClipValue; }
        }

        /// <summary>
        /// Weight of the pose the last blended StartClip faded from: 1 when it starts, falling to
        /// 0 over FadeOverTime seconds.
        /// </summary>
        public float BlendOutFactor { get; private set; }

        /// <summary>Seconds the cross-fade of the current clip takes; each StartClip resets it.</summary>
        public float FadeOverTime { get; set; }

        /// <summary>
        /// Starts a main clip. blend: fade from the present pose. keepPhase: start at the same
        /// fraction of the clip as the one it replaces reached; otherwise a RandomiseStart clip
        /// starts at a random point and any other at its start.
        /// </summary>
        public void StartClip(AnimationClip clip, bool blend, bool keepPhase)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            TimeSpan start = TimeSpan.Zero;
            if (keepPhase && current != null && current.ClipValue.Duration.Ticks > 0)
            {
                double phase = (double)current.TimeValue.Ticks / current.ClipValue.Duration.Ticks;
                start = TimeSpan.FromTicks((long)(phase * clip.Duration.Ticks));
            }
            else
            {
                start = RandomStart(clip);
            }

            if (blend && current != null)
            {
                mBoneTransforms.CopyTo(mBlendFromPose, 0);
                BlendOutFactor = 1.0f;
            }
            else
            {
                BlendOutFactor = 0.0f;
            }

            FadeOverTime = DefaultFadeTime;
            current = new ClipState(clip, start);
        }

        /// <summary>Starts an overlay in place of any other, blending it in.</summary>
        public void StartOverlay(AnimationClip clip, bool mirrored)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            ClipState overlay = new ClipState(clip, RandomStart(clip));
            overlay.Mirrored = mirrored;
            overlay.BlendInTimer = OverlayBlendTime;
            overlay.BlendOutTimer = OverlayBlendTime;
            Overlay = overlay;
        }

        public void StopOverlay()
        {
            Overlay = null;
        }

        static TimeSpan RandomStart(AnimationClip clip)
        {
            if ((clip.Flags & AnimationClip.AnimClipFlags.RandomiseStart) == 0)
                return TimeSpan.Zero;
            return TimeSpan.FromTicks((long)(mRandom.NextDouble() * clip.Duration.Ticks));
        }

        /// <summary>
        /// Moves the clips on by time, and the blends by elapsedSeconds. An overlay that had
        /// blended out by the last call is dropped; a non-looping overlay that has reached its end
        /// blends out.
        /// </summary>
        public void UpdateTimers(TimeSpan time, double elapsedSeconds)
        {
            float elapsed = (float)elapsedSeconds;

            if (Overlay != null && Overlay.BlendOutTimer < 0.0f)
                Overlay = null;

            if (current != null)
                current.Advance(time);

            if (FadeOverTime > 0.0f)
                BlendOutFactor = Math.Max(0.0f, BlendOutFactor - elapsed / FadeOverTime);
            else
                BlendOutFactor = 0.0f;

            if (Overlay != null)
            {
                Overlay.Advance(time);
                Overlay.BlendInTimer = Math.Max(0.0f, Overlay.BlendInTimer - elapsed);
                if ((Overlay.ClipValue.Flags & AnimationClip.AnimClipFlags.Loops) == 0 &&
                    Overlay.TimeValue >= Overlay.ClipValue.Duration)
                {
                    Overlay.BlendOutTimer -= elapsed;
                }
            }
        }

        /// <summary>Works out every transform for the clips' present times.</summary>
        public void Update(ref Matrix rootTransform)
        {
            UpdateBoneTransforms();
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();
        }

        /// <summary>
        /// Bone poses relative to their parents: the main clip, faded from the earlier pose while
        /// BlendOutFactor is above 0, then the overlay over the bones it has keyframes for.
        /// </summary>
        public void UpdateBoneTransforms()
        {
            if (current == null)
                return;

            mSkinningData.BindPose.CopyTo(mSamplePose, 0);
            SamplePose(current);
            float fade = BlendOutFactor;
            for (int bone = 0; bone < mBoneTransforms.Length; bone++)
            {
                if (fade > 0.0f)
                    Matrix.Lerp(ref mSamplePose[bone], ref mBlendFromPose[bone], fade, out mBoneTransforms[bone]);
                else
                    mBoneTransforms[bone] = mSamplePose[bone];
            }

            if (Overlay == null)
                return;

            float weight = (1.0f - Overlay.BlendInTimer / OverlayBlendTime) *
                Math.Min(1.0f, Math.Max(0.0f, Overlay.BlendOutTimer / OverlayBlendTime));
            if (weight <= 0.0f)
                return;

            SamplePose(Overlay);
            for (int bone = 0; bone < mBoneTransforms.Length; bone++)
            {
                if (mSampleKeyed[bone])
                {
                    Matrix under = mBoneTransforms[bone];
                    Matrix.Lerp(ref under, ref mSamplePose[bone], weight, out mBoneTransforms[bone]);
                }
            }
        }

        /// <summary>Model-to-world transforms: each bone's pose times its parent's world transform.</summary>
        public void UpdateWorldTransforms(Matrix rootTransform)
        {
            for (int bone = 0; bone < mWorldTransforms.Length; bone++)
            {
                int parent = mSkinningData.SkeletonHierarchy[bone];
                Matrix parentWorld = parent < 0 ? rootTransform : mWorldTransforms[parent];
                Matrix.Multiply(ref mBoneTransforms[bone], ref parentWorld, out mWorldTransforms[bone]);
            }
        }

        /// <summary>Skin transforms: each bone's inverse bind pose times its world transform.</summary>
        public void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < mSkinTransforms.Length; bone++)
            {
                Matrix inverseBind = mSkinningData.InverseBindPose[bone];
                Matrix.Multiply(ref inverseBind, ref mWorldTransforms[bone], out mSkinTransforms[bone]);
            }
        }

        public Matrix[] GetWorldTransforms()
        {
            return mWorldTransforms;
        }

        public Matrix[] GetSkinTransforms()
        {
            return mSkinTransforms;
        }

        /// <summary>
        /// Puts the state's clip, at its time, into mSamplePose for every bone it has keyframes
        /// for (between two keyframes the transforms are blended), marking those in mSampleKeyed.
        /// </summary>
        void SamplePose(ClipState state)
        {
            TimeSpan time = state.TimeValue;
            Array.Clear(mKeyBefore, 0, mKeyBefore.Length);
            Array.Clear(mKeyAfter, 0, mKeyAfter.Length);

            foreach (Keyframe key in state.ClipValue.Keyframes)
            {
                int bone = key.Bone;
                if (bone < 0 || bone >= mSamplePose.Length)
                    continue;
                if (key.Time <= time)
                {
                    if (mKeyBefore[bone] == null || key.Time >= mKeyBefore[bone].Time)
                        mKeyBefore[bone] = key;
                }
                else if (mKeyAfter[bone] == null || key.Time < mKeyAfter[bone].Time)
                {
                    mKeyAfter[bone] = key;
                }
            }

            for (int bone = 0; bone < mSamplePose.Length; bone++)
            {
                Keyframe before = mKeyBefore[bone];
                Keyframe after = mKeyAfter[bone];
                mSampleKeyed[bone] = before != null || after != null;
                if (!mSampleKeyed[bone])
                    continue;

                if (before == null || after == null)
                {
                    mSamplePose[bone] = (before ?? after).Transform;
                }
                else
                {
                    float amount = (float)((time - before.Time).Ticks / (double)(after.Time - before.Time).Ticks);
                    Matrix a = before.Transform;
                    Matrix b = after.Transform;
                    Matrix.Lerp(ref a, ref b, amount, out mSamplePose[bone]);
                }

                if (state.Mirrored)
                    Mirror(ref mSamplePose[bone]);
            }
        }

        /// <summary>Reflects a transform left to right (through the model's X = 0 plane).</summary>
        static void Mirror(ref Matrix m)
        {
            m.M12 = -m.M12;
            m.M13 = -m.M13;
            m.M14 = -m.M14;
            m.M21 = -m.M21;
            m.M31 = -m.M31;
            m.M41 = -m.M41;
        }
    }
}
