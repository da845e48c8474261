using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// What an animated model carries in its Tag: its clips by name, the bind pose of every bone
    /// (relative to its parent), the inverse of each bone's bind pose in model space, and the
    /// parent index of every bone (-1 for the root; a parent always comes before its children).
    /// </summary>
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        public List<Matrix> BindPose { get; private set; }

        public List<Matrix> InverseBindPose { get; private set; }

        public List<int> SkeletonHierarchy { get; private set; }
    }
}
