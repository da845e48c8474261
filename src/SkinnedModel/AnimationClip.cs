using System;
using System.Collections.Generic;

namespace SkinnedModel
{
    /// <summary>
    /// One animation: keyframes for any number of bones, sorted by time, plus the game's playback
    /// flags and the hold and event times that PlayerRenderer sets for its throwing clips.
    /// </summary>
    public class AnimationClip
    {
        /// <summary>
        /// Player.cs tests some of these as numbers: 8 loops (stick overlays may play over it),
        /// 16 shot, 32 catch (the player stands still), 64 lunge (the clip drives movement), and
        /// 1 or 8 (RandomiseStart or Loops) lets a new clip take over at any time.
        /// </summary>
        [Flags]
        public enum AnimClipFlags
        {
            None = 0,
            RandomiseStart = 1,
            HoldAtTime = 2,
            Event = 4,
            Loops = 8,
            Shot = 16,
            Catch = 32,
            Lunge = 64
        }

        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        public TimeSpan Duration { get; private set; }

        public List<Keyframe> Keyframes { get; private set; }

        public AnimClipFlags Flags { get; set; }

        /// <summary>With Event: the time at which the clip's event fires (the ball is released).</summary>
        public TimeSpan EventTime { get; set; }

        /// <summary>With HoldAtTime: the time at which the clip waits until told to proceed.</summary>
        public TimeSpan HoldAtTime { get; set; }
    }
}
