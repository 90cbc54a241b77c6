using System;
using System.Collections.Generic;
using Windows.Media;

namespace Quavilor.VideoEditor.VideoEffectsAnimation
{
    /// <summary>
    /// Easing curves: each maps the progress through a segment, 0 to 1, onto the share of the change
    /// made by then.
    /// </summary>
    public static class Easings
    {
        public static float Linear(float progress)
        {
            return progress;
        }

        public static float CubicEaseInOut(float progress)
        {
            return progress < 0.5f ? 4 * progress * progress * progress : 1 - (float)Math.Pow(2 - 2 * progress, 3) / 2;
        }
    }

    /// <summary>
    /// A float that follows key frames: before the first key it holds the first value, after the
    /// last key the last value, and between two keys it moves from one to the other along the
    /// easing. The setter receives the value for every frame.
    /// </summary>
    public sealed class FloatAnimatedProperty
    {
        private readonly List<KeyValuePair<TimeSpan, float>> keyFrames = new List<KeyValuePair<TimeSpan, float>>();
        private readonly Func<float, float> easing;
        private readonly Action<float> setter;

        /// <summary>
        /// Key frames added with AddKeyFrame, joined linearly.
        /// </summary>
        public FloatAnimatedProperty(Action<float> setter) : this(Easings.Linear, setter)
        {
        }

        /// <summary>
        /// From one value to another over duration, starting at time zero.
        /// </summary>
        public FloatAnimatedProperty(float from, float to, TimeSpan duration, Func<float, float> easing, Action<float> setter) : this(easing, setter)
        {
            AddKeyFrame(TimeSpan.Zero, from);
            AddKeyFrame(duration, to);
        }

        private FloatAnimatedProperty(Func<float, float> easing, Action<float> setter)
        {
            this.easing = easing;
            this.setter = setter;
        }

        /// <summary>
        /// Keys are expected in time order.
        /// </summary>
        public void AddKeyFrame(TimeSpan time, float value)
        {
            keyFrames.Add(new KeyValuePair<TimeSpan, float>(time, value));
        }

        internal void Update(TimeSpan time)
        {
            int next = keyFrames.FindIndex(keyFrame => keyFrame.Key >= time);
            if (next == 0)
            {
                setter(keyFrames[0].Value);
            }
            else if (next < 0)
            {
                setter(keyFrames[keyFrames.Count - 1].Value);
            }
            else
            {
                KeyValuePair<TimeSpan, float> from = keyFrames[next - 1];
                KeyValuePair<TimeSpan, float> to = keyFrames[next];
                float progress = (float)((time - from.Key) / (to.Key - from.Key));
                setter(from.Value + (to.Value - from.Value) * easing(progress));
            }
        }
    }

    /// <summary>
    /// The animated properties of one effect, on a clock that starts at the given time: ProcessFrame
    /// sets each property for the frame's time less the start.
    /// </summary>
    public sealed class AnimatedPropertyCollection : List<FloatAnimatedProperty>
    {
        private readonly TimeSpan startTime;

        public AnimatedPropertyCollection(TimeSpan startTime)
        {
            this.startTime = startTime;
        }

        public void ProcessFrame(VideoFrame frame)
        {
            TimeSpan time = frame.RelativeTime.Value - startTime;
            foreach (FloatAnimatedProperty property in this)
            {
                property.Update(time);
            }
        }
    }
}
