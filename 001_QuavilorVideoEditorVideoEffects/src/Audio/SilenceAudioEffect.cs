/*
 * Turns mono 32-bit float PCM audio into silence of the same length by scaling every sample by
 * zero. The property set and encoding passed in are stored but never read while processing. Each
 * frame depends only on its own input and output buffers.
 */
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Media;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;

namespace Quavilor.VideoEditor.VideoEffects.Audio
{
    internal sealed class SilenceAudioEffect : IBasicAudioEffect
    {
        private IPropertySet properties;
        private AudioEncodingProperties currentEncodingProperties;
        private List<AudioEncodingProperties> supportedEncodingProperties;

        public bool UseInputFrameForOutput => false;

        public SilenceAudioEffect()
        {
            supportedEncodingProperties = new List<AudioEncodingProperties>();
            // Only mono 32-bit float formats at 44.1 kHz and 48 kHz are offered. These match the
            // float pointer reads in ProcessFrame.
            var encodingProperties44100 = AudioEncodingProperties.CreatePcm(44100, 1, 32);
            encodingProperties44100.Subtype = MediaEncodingSubtypes.Float;
            var encodingProperties48000 = AudioEncodingProperties.CreatePcm(48000, 1, 32);
            encodingProperties48000.Subtype = MediaEncodingSubtypes.Float;
            supportedEncodingProperties.Add(encodingProperties44100);
            supportedEncodingProperties.Add(encodingProperties48000);
        }
        public IReadOnlyList<AudioEncodingProperties> SupportedEncodingProperties => supportedEncodingProperties;

        public void SetEncodingProperties(AudioEncodingProperties encodingProperties)
        {
            currentEncodingProperties = encodingProperties;
        }

        public unsafe void ProcessFrame(ProcessAudioFrameContext context)
        {
            Windows.Media.AudioFrame inputFrame = context.InputFrame;
            Windows.Media.AudioFrame outputFrame = context.OutputFrame;

            using (var inputBuffer = inputFrame.LockBuffer(Windows.Media.AudioBufferAccessMode.Read))
            using (var outputBuffer = outputFrame.LockBuffer(Windows.Media.AudioBufferAccessMode.Write))
            using (var inputReference = inputBuffer.CreateReference())
            using (var outputReference = outputBuffer.CreateReference())
            {
                byte* inputBytes;
                uint inputCapacity;
                ((IMemoryBufferByteAccess)inputReference).GetBuffer(out inputBytes, out inputCapacity);

                byte* outputBytes;
                uint outputCapacity;
                ((IMemoryBufferByteAccess)outputReference).GetBuffer(out outputBytes, out outputCapacity);

                float* inputFloats = (float*)inputBytes;
                float* outputFloats = (float*)outputBytes;

                // Sample count comes from the input byte length, e.g. 4096 bytes gives 1024
                // floats. The output buffer is assumed to hold at least as many.
                int floatInInput = (int)inputBuffer.Length / sizeof(float);
                for (int i = 0; i < floatInInput; ++i)
                {
                    // Multiplying follows IEEE rules rather than assigning zero. Finite samples
                    // become 0 or -0, but a NaN or infinite input sample produces NaN.
                    outputFloats[i] = inputFloats[i] * 0f;
                }

            }
        }

        /// <summary>
        /// Nothing is held between frames; buffers and references are released by the using blocks
        /// inside each ProcessFrame call.
        /// </summary>
        public void Close(MediaEffectClosedReason reason)
        {
        }

        public void DiscardQueuedFrames()
        {
        }

        public void SetProperties(IPropertySet configuration)
        {
            this.properties = configuration;
        }
    }
}
