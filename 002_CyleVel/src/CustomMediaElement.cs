/*
 * Declares the public surface of a media user control with members for a file, adaptive-stream or
 * URI source, transport actions, spherical and multi-spherical view modes, screenshots, casting,
 * drag-and-drop playback and system transport controls. Every member is marked extern, so C# gives
 * no bodies here and the implementations are bound elsewhere at build or run time. Bindings are
 * served through PropertyChanged, while view-mode changes, media end, failures and screenshot taps
 * have their own events. Asynchronous members return WinRT IAsyncAction and IAsyncOperation types
 * rather than Task.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Casting;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Media.SpeechSynthesis;
using Windows.Media.Streaming.Adaptive;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace CyleVel
{
    /// <summary>
    /// The Overload attributes and WinRT async return types mark this as a Windows Runtime type,
    /// whose public classes must be sealed.
    /// </summary>
    public sealed class CustomMediaElement : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one value is shared by all instances and can be read or set without an
        /// instance.
        /// </summary>
        public static extern bool flagCanvasNeedToStart { get; set; }

        public extern CustomMediaElement();

        public extern event PropertyChangedEventHandler PropertyChanged;

        public extern bool IsSourceLoaded { get; set; }
        public extern bool IsVideoStream { get; set; }

        public extern double CameraAngleX { get; set; }

        public extern double CameraAngleY { get; set; }

        public extern bool AutoPlay { get; set; }
        public extern Windows.Storage.StorageFile SourceToPlay { get; set; }

        public extern Windows.Media.Streaming.Adaptive.AdaptiveMediaSource StreamToPlay { get; set; }
        public extern bool IsSphericalViewEnabled { get; set; }
        public extern bool IsStopEnabled { get; set; }
        public extern bool IsPlaybackRateEnabled { get; set; }
        public extern bool IsFastForwardEnabled { get; set; }
        public extern bool IsFastRewindEnabled { get; set; }
        public extern bool IsScreenshotEnabled { get; set; }
        public extern bool IsThumbnailPreviewEnabled { get; set; }
        public extern bool AreTransportControlsEnabled { get; set; }
        public extern bool IsSphericalViewButtonVisible { get; set; }
        public extern bool IsStopButtonVisible { get; set; }
        public extern bool IsPlaybackRateBackwardButtonVisible { get; set; }
        public extern bool IsPlaybackRateForwardButtonVisible { get; set; }
        public extern bool IsFastForwardButtonVisible { get; set; }
        public extern bool IsFastRewindButtonVisible { get; set; }
        public extern bool IsScreenshotButtonVisible { get; set; }
        public extern TimeSpan Position { get; set; }
        public extern TimeSpan SavedPosition { get; set; }
        public extern double PlaybackRate { get; set; }

        public extern MediaElement MediaElement { get; }

        /// <summary>
        /// Windows Runtime metadata does not allow two methods with the same name and arity-free
        /// overloading for all languages, so each overload gets a distinct metadata name; callers
        /// from such languages see SetSourceAsync1 and SetSourceAsync2.
        /// </summary>
        [Windows.Foundation.Metadata.Overload("SetSourceAsync1")]
        public extern IAsyncAction SetSourceAsync(IStorageFile storageFile);

        [Windows.Foundation.Metadata.Overload("SetSourceAsync2")]
        public extern IAsyncAction SetSourceAsync(IStorageFile storageFile, bool forceSphericalViewMode);

        public extern void SetSourceAdaptiveMediaSource(AdaptiveMediaSource adaptiveMediaSource);

        public extern void Play();

        public extern void Pause();

        public extern void Stop();

        public extern IAsyncAction StartSphericalViewAsync();

        public extern IAsyncAction StopSphericalViewAsync();

        public extern bool IsSystemMediaTransportControlsEnabled { get; set; }

        public extern SystemMediaTransportControls SystemControls { get; }

        public extern bool IsDropPlay { get; set; }

        public extern event DragEventHandler DropPlayDragOver;

        public extern event DragEventHandler DropPlayDrop;

        public extern bool IsCompact { get; set; }
        public extern bool IsMultiSphericalViewEnabled { get; set; }
        /// <summary>
        /// Read-only from outside; code that must react to a change subscribes to the Changed event
        /// declared after it, which carries a BooleanEventArgs.
        /// </summary>
        public extern bool IsInMultiSphericalViewMode { get; }

        public extern event EventHandler<CyleVel.Util.BooleanEventArgs> IsInMultiSphericalViewModeChanged;

        public extern bool IsInSphericalViewMode { get; }

        public extern event EventHandler<CyleVel.Util.BooleanEventArgs> IsInSphericalViewModeChanged;

        public extern bool IsMultiSphericalViewButtonVisible { get; set; }
        /// <summary>
        /// These commands are settable, so a host can assign or bind its own ICommand
        /// implementations.
        /// </summary>
        public extern ICommand LoadedVideoCommand { get; set; }
        public extern ICommand StopVideo { get; set; }
        public extern ICommand VideoSnapshot { get; set; }

        public extern IAsyncAction StartMultiSphericalViewAsync();

        public extern IAsyncAction StopMultiSphericalViewAsync();

        public extern event RoutedEventHandler MediaEnded;

        public extern event ExceptionRoutedEventHandler MediaFailed;

        public extern event TypedEventHandler<MediaElement, PartialMediaFailureDetectedEventArgs> PartialMediaFailureDetected;

        public extern IAsyncOperation<ImageStream> CapturePausedFrameWithoutEffectAsync();

        public extern event EventHandler<CyleVel.Util.ScreenshotEventArgs> ScreenshotButtonTapped;

        public extern void SetupSpherical();

        public extern IAsyncOperation<ImageStream> GetScreenshotAsync();

        /// <summary>
        /// Returns a Windows.Media.Casting source, which a casting picker or connection can use as
        /// what it sends to a remote device.
        /// </summary>
        public extern CastingSource GetAsCastingSource();

        /// <summary>
        /// A Uri source alongside SourceToPlay and StreamToPlay, giving three separate properties
        /// through which a source can be assigned.
        /// </summary>
        public extern Uri Source { get; set; }
    }
}
