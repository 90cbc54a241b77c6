/*
 * Applies a volume gain to mono 32-bit float audio as a Windows media effect, with a linear
 * fade-out over the last second before a configured duration. The host calls SetProperties to hand
 * in a property set and SetEncodingProperties to fix the format. The set reaches
 * volumeEffectProperties only if SetProperties ran first. ProcessFrame then locks the input and
 * output buffers and gets raw pointers through the IMemoryBufferByteAccess COM interface. It
 * writes each input sample, scaled, to the output frame.
 */
namespace Quavilor.VideoEditor.VideoEffects.Audio {
    using Quavilor.VideoEditor.Libraries.Services.Common;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using FoundationIPropertySet = Windows.Foundation.Collections.IPropertySet;
    using IMemoryBufferReference = Windows.Foundation.IMemoryBufferReference;
    using AudioBuffer = Windows.Media.AudioBuffer;
    using AudioBufferAccessMode = Windows.Media.AudioBufferAccessMode;
    using AudioFrame = Windows.Media.AudioFrame;
    using IMediaExtension = Windows.Media.IMediaExtension;
    using MediaEncodingSubtypes = Windows.Media.MediaProperties.MediaEncodingSubtypes;
    using AudioEncodingProperties = Windows.Media.MediaProperties.AudioEncodingProperties;
    using IBasicAudioEffect = Windows.Media.Effects.IBasicAudioEffect;
    using MediaEffectClosedReason = Windows.Media.Effects.MediaEffectClosedReason;
    using ProcessAudioFrameContext = Windows.Media.Effects.ProcessAudioFrameContext;

    internal sealed class VolumeAudioEffect : IBasicAudioEffect, IMediaExtension {

        /// <summary>
        /// Property set from SetProperties, kept until SetEncodingProperties passes it to
        /// volumeEffectProperties.
        /// </summary>
        private FoundationIPropertySet properties;

        private VolumeEffectProperties volumeEffectProperties = new VolumeEffectProperties();

        private AudioEncodingProperties currentEncodingProperties;

        private List<AudioEncodingProperties> supportedEncodingProperties;

        /// <summary>
        /// False, so the pipeline supplies a separate output frame, which ProcessFrame fills
        /// entirely from the input samples.
        /// </summary>
        public bool UseInputFrameForOutput => false;

        public VolumeAudioEffect() {
            this.supportedEncodingProperties = new List<AudioEncodingProperties>();

            // Both formats are one channel, 32 bits per sample with the Float subtype, which
            // matches ProcessFrame reading every 4 bytes as one float.
            AudioEncodingProperties encodingProperties44100 = AudioEncodingProperties.CreatePcm(44100, 1, 32);
            encodingProperties44100.Subtype = MediaEncodingSubtypes.Float;

            AudioEncodingProperties encodingProperties48000 = AudioEncodingProperties.CreatePcm(48000, 1, 32);
            encodingProperties48000.Subtype = MediaEncodingSubtypes.Float;

            this.supportedEncodingProperties.Add(encodingProperties44100);
            this.supportedEncodingProperties.Add(encodingProperties48000);
        }

        public IReadOnlyList<AudioEncodingProperties> SupportedEncodingProperties {
            get {
                return this.supportedEncodingProperties;
            }
        }

        /// <summary>
        /// Runs after format negotiation. It binds the stored property set only if SetProperties
        /// has already been called, otherwise volumeEffectProperties keeps its defaults.
        /// </summary>
        public void SetEncodingProperties(AudioEncodingProperties encodingProperties) {
            this.currentEncodingProperties = encodingProperties;
            if (this.properties != null) {
                ((IEffectProperties)this.volumeEffectProperties).PropertySet = properties;
            }
        }

        public unsafe void ProcessFrame(ProcessAudioFrameContext context) {
            AudioFrame inputFrame = context.InputFrame;
            AudioFrame outputFrame = context.OutputFrame;

            using (var audioBufferInput = inputFrame.LockBuffer(AudioBufferAccessMode.Read))
            using (var audioBufferOutput = outputFrame.LockBuffer(AudioBufferAccessMode.Write)) {
                using (IMemoryBufferReference inputReference = audioBufferInput.CreateReference())
                using (IMemoryBufferReference outputReference = audioBufferOutput.CreateReference()) {
                    byte* inputArray;
                    byte* outputArray;
                    uint inputCapacity;
                    ((IMemoryBufferByteAccess)inputReference).GetBuffer(out inputArray, out inputCapacity);
                    uint outputCapacity;
                    ((IMemoryBufferByteAccess)outputReference).GetBuffer(out outputArray, out outputCapacity);
                    float* inputSamples = (float*)inputArray;
                    float* outputSamples = (float*)outputArray;
                    // Four bytes per float, so for example a 1920-byte input buffer gives 480
                    // samples; the output is written for the same count.
                    int sampleCount = (int)audioBufferInput.Length / 4;
                    // A frame fades when its start time lies between Duration minus one second and
                    // Duration, both inclusive; frames without a RelativeTime are never faded.
                    bool isFadeOut = inputFrame.RelativeTime.HasValue && inputFrame.RelativeTime.Value.TotalSeconds >= volumeEffectProperties.Duration.TotalSeconds - 1 && inputFrame.RelativeTime.Value.TotalSeconds <= volumeEffectProperties.Duration.TotalSeconds;
                    // Gain falls linearly from 1 to 0: with Duration 10 s, a frame starting at
                    // 9.25 s gets 0.75, multiplied by Volume. The value is fixed per frame, not
                    // per sample.
                    float fadeOutVolume = isFadeOut ? (float)(this.volumeEffectProperties.Duration.TotalSeconds - inputFrame.RelativeTime.Value.TotalSeconds) : 1f;
                    for (int i = 0; i < sampleCount; i++) {
                        if (isFadeOut) {
                            outputSamples[i] = inputSamples[i] * fadeOutVolume * volumeEffectProperties.Volume;
                        } else {
                            outputSamples[i] = inputSamples[i] * volumeEffectProperties.Volume;
                        }
                    }
                }
            }
        }

        public void Close(MediaEffectClosedReason reason) {
        }

        public void DiscardQueuedFrames() {
        }

        public void SetProperties(FoundationIPropertySet configuration) {
            this.properties = configuration;
        }
    }

    /// <summary>
    /// COM interface for raw access to a memory buffer's bytes; the Guid lets the cast in
    /// ProcessFrame query the buffer reference for it, and GetBuffer returns a pointer and the
    /// capacity in bytes.
    /// </summary>
    [ComImport]
    [Guid("5b0d3235-4dba-4d44-865e-8f1d0e4fd04d")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal unsafe interface IMemoryBufferByteAccess {
        void GetBuffer(out byte* buffer, out uint capacity);
    }
}
