// Stand-in for the Windows Runtime's playback types: the system media transport controls
// (Windows.Media), casting (Windows.Media.Casting), media sources (Windows.Media.Core) and adaptive
// streaming (Windows.Media.Streaming.Adaptive). Plain: values are stored and handed back; nothing is
// fetched or played.
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Core;

namespace Windows.Media
{
    public enum MediaPlaybackStatus
    {
        Closed = 0,
        Stopped = 2,
        Playing = 3,
        Paused = 4,
    }

    public enum SystemMediaTransportControlsButton
    {
        Play,
        Pause,
        Stop,
    }

    public sealed class SystemMediaTransportControlsButtonPressedEventArgs
    {
        internal SystemMediaTransportControlsButtonPressedEventArgs(SystemMediaTransportControlsButton button)
        {
            Button = button;
        }

        public SystemMediaTransportControlsButton Button { get; }
    }

    /// <summary>
    /// The system's media controls of the current view (one per thread here).
    /// </summary>
    public sealed class SystemMediaTransportControls
    {
        [ThreadStatic]
        private static SystemMediaTransportControls current;

        public MediaPlaybackStatus PlaybackStatus { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsPlayEnabled { get; set; }
        public bool IsPauseEnabled { get; set; }
        public bool IsStopEnabled { get; set; }

        public event TypedEventHandler<SystemMediaTransportControls, SystemMediaTransportControlsButtonPressedEventArgs> ButtonPressed;

        public static SystemMediaTransportControls GetForCurrentView()
        {
            return current ??= new SystemMediaTransportControls();
        }

        // Stand-in member: the host presses a button of the system's controls.
        public void RaiseButtonPressed(SystemMediaTransportControlsButton button)
        {
            ButtonPressed?.Invoke(this, new SystemMediaTransportControlsButtonPressedEventArgs(button));
        }
    }
}

namespace Windows.Media.Casting
{
    public sealed class CastingSource
    {
        internal CastingSource()
        {
        }
    }
}

namespace Windows.Media.Core
{
    public interface IMediaSource
    {
    }

    public sealed class MediaStreamSource : IMediaSource
    {
        internal MediaStreamSource()
        {
        }
    }
}

namespace Windows.Media.Streaming.Adaptive
{
    public sealed class AdaptiveMediaSource : IMediaSource
    {
        private AdaptiveMediaSource()
        {
        }

        public static IAsyncOperation<AdaptiveMediaSourceCreationResult> CreateFromUriAsync(Uri uri)
        {
            return Task.FromResult(new AdaptiveMediaSourceCreationResult(new AdaptiveMediaSource())).AsAsyncOperation();
        }
    }

    public sealed class AdaptiveMediaSourceCreationResult
    {
        internal AdaptiveMediaSourceCreationResult(AdaptiveMediaSource mediaSource)
        {
            MediaSource = mediaSource;
        }

        public AdaptiveMediaSource MediaSource { get; }
    }
}
