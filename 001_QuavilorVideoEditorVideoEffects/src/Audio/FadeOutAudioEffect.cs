/*
 * Fades out mono 32-bit float PCM audio over the one second that ends at the TimeSpan stored under
 * "Duration" in the property set. ProcessFrame reads Duration from that set on every frame, so
 * SetProperties must have supplied it before the first frame. Samples outside that window are
 * copied unchanged.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;

namespace Quavilor.VideoEditor.VideoEffects.Audio
{
	internal sealed class FadeOutAudioEffect : IBasicAudioEffect, IAudioFadeOutEffectClass
	{

		private AudioEncodingProperties currentEncodingProperties;
		private List<AudioEncodingProperties> supportedEncodingProperties;
		private IPropertySet properties;

		public IPropertySet Properties { get => properties; }
		private TimeSpan Duration
		{
			get
			{
				// Expects a boxed TimeSpan under "Duration"; a value of any other type makes this
				// cast throw.
				return (TimeSpan)Properties["Duration"];
			}
		}

		public bool UseInputFrameForOutput => false;

		public FadeOutAudioEffect()
		{
			supportedEncodingProperties = new List<AudioEncodingProperties>();
			// Both offered formats are mono 32-bit float, at 44.1 kHz or 48 kHz. This is what lets
			// ProcessFrame treat the raw buffers as float arrays.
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

				// Number of samples, taken from the input's byte length: a 1920-byte buffer holds
				// 480 floats. The output is written for the same count.
				int floatInInput = (int)inputBuffer.Length / sizeof(float);
				// The fade window is [Duration - 1 s, Duration], tested against the frame's start
				// time. A frame without a RelativeTime never fades.
				bool fadeOutDurationReach = inputFrame.RelativeTime.HasValue && inputFrame.RelativeTime.Value.TotalSeconds >= Duration.TotalSeconds - 1.0d && inputFrame.RelativeTime.Value.TotalSeconds <= Duration.TotalSeconds;
				// The gain is the seconds left until Duration: with Duration 10 s and a frame at
				// 9.25 s it is 0.75. The gain is fixed for the whole frame, so the fade steps at
				// frame boundaries rather than changing per sample.
				float decreaseRate = (float)(this.Duration.TotalSeconds - inputFrame.RelativeTime.GetValueOrDefault().TotalSeconds);

				for (int i = 0; i < floatInInput; ++i)
				{
					if (fadeOutDurationReach)
					{
						outputFloats[i] = inputFloats[i] * decreaseRate;
					}
					else
					{
						outputFloats[i] = inputFloats[i];
					}
				}
			}

		}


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
