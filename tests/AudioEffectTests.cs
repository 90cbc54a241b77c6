/*
 * Xunit tests that start audio effects with a PropertySet through Host.StartAudio, push sample
 * buffers through Host.Play at a given playback time, and compare the output samples. Each
 * expected value is the input sample times a gain. The gain is Volume (where the effect reads it)
 * times a fade factor that drops from 1 to 0 across the last second before Duration. Outside that
 * window, and when no time is given, only Volume applies.
 */
using System;
using Quavilor.VideoEditor.VideoEffects.Audio;
using Windows.Foundation.Collections;
using Windows.Media.Effects;
using Xunit;

namespace Tests
{
    public class AudioEffectTests
    {
        private static TimeSpan Seconds(double seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }

        [Fact]
        public void FadeOutAudioEffectFadesTheLastSecondBeforeDuration()
        {
            // A 10 s Duration puts the fade window at 9 to 10 s.
            FadeOutAudioEffect effect = Host.StartAudio(new FadeOutAudioEffect(), new PropertySet { ["Duration"] = Seconds(10) });

            // At 9.25 s the fade factor is 10 − 9.25 = 0.75, so 0.5 becomes 0.375 and −1 becomes
            // −0.75.
            Assert.Equal(new[] { 0.375f, -0.75f }, Host.Play(effect, Seconds(9.25), 0.5f, -1));
        }

        [Fact]
        public void SilenceAudioEffectWritesSilenceOfTheSameLength()
        {
            SilenceAudioEffect effect = Host.StartAudio(new SilenceAudioEffect(), new PropertySet());

            // A third sample is passed here to show that the output has as many zeros as there
            // were input samples, whatever their values.
            Assert.Equal(new[] { 0f, 0f, 0f }, Host.Play(effect, Seconds(1), 0.5f, -1, 0.25f));
        }

        [Fact]
        public void VolumeAudioEffectScalesByVolumeAndFadesTheLastSecond()
        {
            VolumeAudioEffect effect = Host.StartAudio(new VolumeAudioEffect(), new PropertySet { ["Volume"] = 0.5f, ["Duration"] = Seconds(10) });

            // At 5 s the time is outside the fade window, so only Volume 0.5 scales the samples:
            // 0.5 becomes 0.25.
            Assert.Equal(new[] { 0.25f, -0.5f }, Host.Play(effect, Seconds(5), 0.5f, -1));
            // At 9.5 s the fade factor 0.5 multiplies Volume 0.5, giving a gain of 0.25: 0.5
            // becomes 0.125 and −1 becomes −0.25.
            Assert.Equal(new[] { 0.125f, -0.25f }, Host.Play(effect, Seconds(9.5), 0.5f, -1));
        }

        [Theory]
        [InlineData(typeof(FadeOutAudioEffect), 8.5, 1)]
        [InlineData(typeof(FadeOutAudioEffect), 10.0, 0)]
        [InlineData(typeof(FadeOutAudioEffect), 10.5, 1)]
        [InlineData(typeof(FadeOutAudioEffect), null, 1)]
        [InlineData(typeof(VolumeAudioEffect), 8.5, 0.5)]
        [InlineData(typeof(VolumeAudioEffect), 10.0, 0)]
        [InlineData(typeof(VolumeAudioEffect), 10.5, 0.5)]
        [InlineData(typeof(VolumeAudioEffect), null, 0.5)]
        public void TheFadeWindowRunsFromOneSecondBeforeDurationUpToDurationInclusive(Type effectClass, double? seconds, float gain)
        {
            // Both keys go into one set so each class can read what it uses; the FadeOut rows
            // expect gain 1 outside the fade, so that effect does not apply Volume.
            PropertySet properties = new PropertySet { ["Volume"] = 0.5f, ["Duration"] = Seconds(10) };
            IBasicAudioEffect effect = Host.StartAudio((IBasicAudioEffect)Activator.CreateInstance(effectClass), properties);

            // A null time plays a frame with no RelativeTime, and the expected gain is then the
            // unfaded one; at exactly 10 s the gain is 0, and from 10.5 s on it is unfaded again.
            Assert.Equal(new[] { gain }, Host.Play(effect, seconds.HasValue ? Seconds(seconds.Value) : null, 1));
        }
    }
}
