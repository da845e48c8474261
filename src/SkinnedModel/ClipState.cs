using System;

namespace SkinnedModel
{
    /// <summary>
    /// One clip being played: the main clip (AnimationPlayer.current) or the overlay
    /// (AnimationPlayer.Overlay). Holds where the clip has got to and, for an overlay, how far it
    /// has blended in and out.
    /// </summary>
    public class ClipState
    {
        internal ClipState(AnimationClip clip, TimeSpan startTime)
        {
            ClipValue = clip;
            TimeValue = startTime;
        }

        public AnimationClip ClipValue { get; private set; }

        public TimeSpan TimeValue { get; private set; }

        /// <summary>True after the update in which the time passed the clip's EventTime.</summary>
        public bool EventOccured { get; private set; }

        /// <summary>
        /// A clip flagged HoldAtTime stops at its HoldAtTime until this is set (the pass button is
        /// released, or the AI throws at once).
        /// </summary>
        public bool ProceedPastHold { get; set; }

        /// <summary>The overlay is played reflected left to right.</summary>
        public bool Mirrored { get; internal set; }

        /// <summary>Seconds left before an overlay is fully blended in.</summary>
        public float BlendInTimer { get; internal set; }

        /// <summary>
        /// Seconds left before an overlay that has reached its end is fully blended out; below 0
        /// it no longer shows, and the player drops it at its next UpdateTimers.
        /// </summary>
        public float BlendOutTimer { get; internal set; }

        public bool IsBlendingIn()
        {
            return BlendInTimer > 0.0f;
        }

        /// <summary>
        /// Moves the time on: stops at the hold time while held, wraps a looping clip, stops a
        /// non-looping one at its end, and notes whether the event time was passed.
        /// </summary>
        internal void Advance(TimeSpan elapsed)
        {
            AnimationClip clip = ClipValue;
            TimeSpan from = TimeValue;
            TimeSpan to = from + elapsed;
            EventOccured = false;

            if ((clip.Flags & AnimationClip.AnimClipFlags.HoldAtTime) != 0 && !ProceedPastHold &&
                from <= clip.HoldAtTime && to > clip.HoldAtTime)
            {
                to = clip.HoldAtTime;
            }

            if (to >= clip.Duration)
            {
                if ((clip.Flags & AnimationClip.AnimClipFlags.Loops) != 0 && clip.Duration.Ticks > 0)
                {
                    TimeSpan wrapped = TimeSpan.FromTicks(to.Ticks % clip.Duration.Ticks);
                    CheckEvent(from, clip.Duration, false);
                    CheckEvent(TimeSpan.Zero, wrapped, false);
                    if (to - from >= clip.Duration)
                        CheckEvent(TimeSpan.Zero, clip.Duration, false);
                    to = wrapped;
                }
                else
                {
                    to = clip.Duration;
                    CheckEvent(from, to, true);
                }
            }
            else
            {
                CheckEvent(from, to, false);
            }

            TimeValue = to;
        }

        void CheckEvent(TimeSpan from, TimeSpan to, bool includeEnd)
        {
            AnimationClip clip = ClipValue;
            if ((clip.Flags & AnimationClip.AnimClipFlags.Event) == 0)
                return;

            TimeSpan e = clip.EventTime;
            if (from <= e && (e < to || (includeEnd && e == to && from < to)))
                EventOccured = true;
        }
    }
}
