/*
 * Plays one video file or adaptive stream inside a user control that wraps an inner MediaElement
 * (customME) and a custom transport-control bar (customTC), and exposes their options as
 * dependency properties for XAML binding. Assigning SourceToPlay or StreamToPlay starts loading.
 * For a file, SetSourceAsync builds a one-clip MediaComposition on the UI thread under a
 * semaphore. SetCustomMESourceAsync then plays either that composition with a 360 video effect
 * attached (spherical modes) or a plain read stream of the file. The position is saved before
 * every source swap and restored in OnMediaOpened. Camera angles, window size and pause state pass
 * to the effect through the shared _effectConfiguration property set.
 */
using Microsoft.Graphics.Canvas;
using CyleVel.Controls;
using CyleVel.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Foundation.Metadata;
using Windows.Graphics.Imaging;
using Windows.Media.Casting;
using Windows.Media.Core;
using Windows.Media.Editing;
using Windows.Media.Effects;
using Windows.Media.Streaming.Adaptive;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using System.Windows.Input;
using Windows.Media;
using Quavilor.Gallery.CommonLibraries.CommonUtils;
using EffectsLibrary;


// The User Control item template is documented at https://go.microsoft.com/fwlink/?LinkId=234236

namespace CyleVel
{
    public sealed partial class CustomMediaElement2 : UserControl, INotifyPropertyChanged
    {
        #region DependencyProperties
        /// <summary>
        /// The three command properties are run by the handlers below: VideoSnapshot on a
        /// screenshot tap, StopVideo from StopButtonCommandExec and LoadedVideoCommand after media
        /// opens.
        /// </summary>
        private static readonly DependencyProperty VideoSnapshotProperty =
            DependencyProperty.Register("VideoSnapshot", typeof(ICommand), typeof(CustomMediaElement2), new PropertyMetadata(null));
        private static readonly DependencyProperty StopVideoProperty =
            DependencyProperty.Register("StopVideo", typeof(ICommand), typeof(CustomMediaElement2), new PropertyMetadata(null));
        private static readonly DependencyProperty LoadedVideoCommandProperty =
           DependencyProperty.Register("LoadedVideoCommand", typeof(ICommand), typeof(CustomMediaElement2), new PropertyMetadata(null));

        private static readonly DependencyProperty AreTransportControlsEnabledProperty =
            DependencyProperty.Register("AreTransportControlsEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        /// <summary>
        /// This AutoPlay belongs to the control and defaults to true; it is checked in
        /// OnMediaOpened, because SetCustomMESourceAsync always turns off the inner element's own
        /// AutoPlay.
        /// </summary>
        private static readonly DependencyProperty AutoPlayProperty =
            DependencyProperty.Register("AutoPlay", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(true));
        private static readonly DependencyProperty IsCompactProperty =
           DependencyProperty.Register("IsCompact", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty PlaybackRateProperty =
            DependencyProperty.Register("PlaybackRate", typeof(double), typeof(CustomMediaElement2), new PropertyMetadata(1.0));
        private static readonly DependencyProperty IsPlaybackRateEnabledProperty =
            DependencyProperty.Register("IsPlaybackRateEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsPlaybackRateForwardButtonVisibleProperty =
            DependencyProperty.Register("IsPlaybackRateForwardButtonVisible", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsPlaybackRateBackwardButtonVisibleProperty =
            DependencyProperty.Register("IsPlaybackRateBackwardButtonVisible", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsFastForwardButtonVisibleProperty =
            DependencyProperty.Register("IsFastForwardButtonVisible", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsFastForwardEnabledProperty =
            DependencyProperty.Register("IsFastForwardEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsFastRewindButtonVisibleProperty =
            DependencyProperty.Register("IsFastRewindButtonVisible", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsFastRewindEnabledProperty =
           DependencyProperty.Register("IsFastRewindEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsStopButtonVisibleProperty =
           DependencyProperty.Register("IsStopButtonVisible", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsStopEnabledProperty =
          DependencyProperty.Register("IsStopEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsScreenshotButtonVisibleProperty =
          DependencyProperty.Register("IsScreenshotButtonVisible", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(true));
        private static readonly DependencyProperty IsScreenshotEnabledProperty =
          DependencyProperty.Register("IsScreenshotEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsVideoStreamProperty =
            DependencyProperty.Register("IsVideoStreamEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(CustomMediaElement2), new PropertyMetadata(null));
        /// <summary>
        /// Its change callback loads any non-null file through SetSourceAsync; setting it to null
        /// stops playback and clears the source.
        /// </summary>
        private static readonly DependencyProperty SourceToPlayProperty =
            DependencyProperty.Register("SourceToPlay", typeof(StorageFile), typeof(CustomMediaElement2), new PropertyMetadata(null, OnSourceToPlayChanged));
        /// <summary>
        /// Its change callback hands any non-null stream to SetSourceAdaptiveMediaSource; setting
        /// it to null stops playback and clears the source in the same way as a null SourceToPlay.
        /// </summary>
        private static readonly DependencyProperty StreamToPlayProperty =
            DependencyProperty.Register("StreamToPlay", typeof(AdaptiveMediaSource), typeof(CustomMediaElement2), new PropertyMetadata(null, OnStreamToPlayChanged));
        private static readonly DependencyProperty IsSourceLoadedProperty =
            DependencyProperty.Register("IsSourceLoaded", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        private static readonly DependencyProperty IsDropPlayProperty =
            DependencyProperty.Register("IsDropPlay", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        /// <summary>
        /// Its change callback reacts only when the value becomes false, and then also forces
        /// IsInMultiSphericalViewMode off.
        /// </summary>
        internal static readonly DependencyProperty IsMultiSphericalViewEnabledProperty =
            DependencyProperty.Register("IsMultiSphericalViewEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false, IsMultiSphericalViewEnabledChanged));
        internal static readonly DependencyProperty IsMultiSphericalViewButtonVisibleProperty =
            DependencyProperty.Register("IsMultiSphericalViewButtonVisibleProperty", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        /// <summary>
        /// Its change callback raises IsInMultiSphericalViewModeChanged and re-measures the
        /// transport controls.
        /// </summary>
        internal static readonly DependencyProperty IsInMultiSphericalViewModeProperty =
        DependencyProperty.Register("IsInMultiSphericalViewMode", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false, OnIsInMultiSphericalViewModeChanged));
        /// <summary>
        /// Any change to this value, on or off, resets IsInSphericalViewMode to false, which in
        /// turn also leaves multi view mode.
        /// </summary>
        internal static readonly DependencyProperty IsSphericalViewEnabledProperty =
            DependencyProperty.Register("IsSphericalViewEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false, IsSphericalViewEnabledChanged));
        internal static readonly DependencyProperty IsSphericalViewButtonVisibleProperty =
            DependencyProperty.Register("IsSphericalViewButtonVisible", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false));
        /// <summary>
        /// Its change callback drops multi view mode whenever this becomes false, then raises
        /// IsInSphericalViewModeChanged.
        /// </summary>
        internal static readonly DependencyProperty IsInSphericalViewModeProperty =
            DependencyProperty.Register("IsInSphericalViewMode", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false, OnIsInSphericalViewModeChanged));
        /// <summary>
        /// Default camera heading and pitch in degrees, used when the spherical metadata gives none
        /// and when CameraAngleX/Y are reset after each spherical source is set.
        /// </summary>
        private const double DEFAULT_CAMERA_X = 180;
        private const double DEFAULT_CAMERA_Y = 0;
        /// <summary>
        /// Camera angles taken from the metadata in SetupSpherical, or reset to the defaults in
        /// SetSourceAsync; OnMediaEnded writes them back to the effect so the view returns to its
        /// start.
        /// </summary>
        private double initialCameraX;
        private double initialCameraY;
        /// <summary>
        /// The file last passed to SetSourceAsync. A reference comparison with it decides whether
        /// the composition must be rebuilt, and the plain-playback branch opens it again on every
        /// source swap.
        /// </summary>
        internal IStorageFile currentStorageFile;
        /// <summary>
        /// One-clip composition built from currentStorageFile. Null means it must be rebuilt on the
        /// next load. Spherical playback and both screenshot methods read from it.
        /// </summary>
        internal MediaComposition currentMediaComposition;
        /// <summary>
        /// Spherical metadata read in SetSourceAsync only while IsSphericalViewEnabled is set;
        /// SetupSpherical reads its heading and pitch.
        /// </summary>
        private SphericalMetadata metadata;
        /// <summary>
        /// Cleared whenever a new composition is built, so SetupSpherical re-applies the source at
        /// most once per loaded file.
        /// </summary>
        private bool hasSetupSpherical;
        /// <summary>
        /// Count of one, so only one load at a time can build or replace currentMediaComposition;
        /// it is released before the source is applied.
        /// </summary>
        private SemaphoreSlim setSourceSemaphore;
        /// <summary>
        /// The read stream now held by the MediaElement and the thumbnail preview; it is disposed
        /// only when the next file stream replaces it.
        /// </summary>
        private IRandomAccessStream currentStream;
        /// <summary>
        /// Property set handed to the 360 effect definitions. This class writes SpinX, SpinY,
        /// Height, Width and ReturningFromPause into it and reads CanvasLastBitmap from it.
        /// </summary>
        private IPropertySet _effectConfiguration;
        /// <summary>
        /// The getter of IsThumbnailPreviewEnabled further masks this value on ARM; the change
        /// callback pushes new values into the preview.
        /// </summary>
        private static readonly DependencyProperty IsThumbnailPreviewEnabledProperty = DependencyProperty.Register("IsThumbnailPreviewEnabled", typeof(bool), typeof(CustomMediaElement2), new PropertyMetadata(false, IsThumbnailPreviewEnabledPropertyChanged));
        public CustomMediaElement2()
        {
            // Starts the camera heading at the 180-degree default; cameraAngleY keeps its zero
            // default, which matches DEFAULT_CAMERA_Y.
            cameraAngleX = DEFAULT_CAMERA_X;
            _eventTokenTable = new EventRegistrationTokenTable<EventHandler<ScreenshotEventArgs>>();
            _eventTokenDictionary = new Dictionary<EventRegistrationToken, EventHandler<ScreenshotEventArgs>>();
            // customME, customTC and mainGrid exist only after InitializeComponent, so every step
            // below that touches them must stay after this call.
            this.InitializeComponent();
            // XAML bindings inside mainGrid resolve against this control's own properties, such as
            // the button visibility and enabled flags.
            mainGrid.DataContext = this;
            // GetForCurrentView must run on the view's UI thread, which the constructor does; the
            // controls stay inert until IsSystemMediaTransportControlsEnabled is set.
            SystemControls = SystemMediaTransportControls.GetForCurrentView();
            // Hooks the inner Position property so that bindings on this control's Position update
            // during playback.
            SetupComplexProperties();
            SetupSphericalControls();
            // Gives the transport bar a back reference to this control, which it may use to drive
            // playback and spherical modes.
            customTC.CustomMediaElement = this;
            customTC.ScreenshotButtonTapped += SnapshotCommandExec;
            // Restores the saved position and starts playback after each source swap; see
            // OnMediaOpened.
            customME.MediaOpened += OnMediaOpened;
            // Created last; nothing can call SetSourceAsync before the constructor finishes.
            setSourceSemaphore = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Each source swap in SetCustomMESourceAsync first stores the current position, so this
        /// handler resumes at the same place. For example, switching to spherical view at 1:30
        /// reopens at 1:30. A null or cleared source sets savedPosition to zero, so the new file
        /// starts at the beginning.
        /// </summary>
        private void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            Position = savedPosition;
            if (AutoPlay)
            {
                // This is the only place playback starts automatically, because
                // SetCustomMESourceAsync sets the inner element's AutoPlay to false.
                customME.Play();
            }
            // Runs after the seek and the optional Play, with a null parameter, and only when the
            // bound command allows it.
            if (LoadedVideoCommand != null && LoadedVideoCommand.CanExecute(null))
            {
                LoadedVideoCommand.Execute(null);
            }
        }

        /// <summary>
        /// Passes the ScreenshotEventArgs from the transport bar as the command parameter; unlike
        /// LoadedVideoCommand, CanExecute is not consulted.
        /// </summary>
        private void SnapshotCommandExec(object sender, ScreenshotEventArgs e)
        {
            if (VideoSnapshot != null)
            {
                VideoSnapshot.Execute(e);
            }
        }

        /// <summary>
        /// Passes the BooleanEventArgs through as the StopVideo command parameter, again without a
        /// CanExecute check.
        /// </summary>
        private void StopButtonCommandExec(object sender, BooleanEventArgs e)
        {
            if (StopVideo != null)
            {
                StopVideo.Execute(e);
            }
        }
        /// <summary>
        /// Switches into spherical mode with the camera taken from the metadata. For example, a
        /// file with a pitch but no heading gets heading 180 and that pitch. metadata must already
        /// have been read by SetSourceAsync with spherical view enabled, or the dereference throws.
        /// The method is async void, so callers cannot await the source swap.
        /// </summary>
        public async void SetupSpherical()
        {
            IsInSphericalViewMode = true;
            VideoHasSphericalMetadata = true;

            initialCameraX = metadata.HeadingDegrees ?? DEFAULT_CAMERA_X;
            initialCameraY = metadata.PitchDegrees ?? DEFAULT_CAMERA_Y;

            // Only the first call after a new composition re-applies the source; later calls just
            // update the flags and the camera start values.
            if (!hasSetupSpherical)
            {
                await SetCustomMESourceAsync();
                hasSetupSpherical = true;
            }
        }

        /// <summary>
        /// Exposes the inner element for callers that need MediaElement members this control does
        /// not forward.
        /// </summary>
        public MediaElement MediaElement
        {
            get { return customME; }
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// check and the call cannot cause a null invoke.
        /// </summary>
        private void OnPropertyChanged(string value)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(value));
            }
        }
        #endregion

        #region Properties

        #region ButtonProperties
        /// <summary>
        /// Called when the user creates a snapshot of the current video
        /// </summary>
        public ICommand VideoSnapshot
        {
            get { return (ICommand)GetValue(VideoSnapshotProperty); }
            set { SetValue(VideoSnapshotProperty, value); }
        }
        /// <summary>
        /// Called when the user stops the current video
        /// </summary>
        public ICommand StopVideo
        {
            get { return (ICommand)GetValue(StopVideoProperty); }
            set { SetValue(StopVideoProperty, value); }
        }
        /// <summary>
        /// Called when the video is loaded to custom media element
        /// </summary>
        public ICommand LoadedVideoCommand
        {
            get { return (ICommand)GetValue(LoadedVideoCommandProperty); }
            set { SetValue(LoadedVideoCommandProperty, value); }
        }
        #endregion
        /// <summary>
        /// Defines whether to use transport controls
        /// </summary>
        public bool AreTransportControlsEnabled
        {
            get { return (bool)GetValue(AreTransportControlsEnabledProperty); }
            set { SetValue(AreTransportControlsEnabledProperty, value); }
        }
        /// <summary>
        /// Gets or sets a value that indicates whether content should automatically begin playing when loaded
        /// </summary>
        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether elements of the player are hidden if they don't fit
        /// </summary>
        public bool IsCompact
        {
            get { return (bool)GetValue(IsCompactProperty); }
            set { SetValue(IsCompactProperty, value); }
        }
        /// <summary>
        /// Gets or sets the playback speed
        /// </summary>
        public double PlaybackRate
        {
            get { return (double)GetValue(PlaybackRateProperty); }
            set { SetValue(PlaybackRateProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the PlaybackRate property and buttons are enabled
        /// </summary>
        public bool IsPlaybackRateEnabled
        {
            get { return (bool)GetValue(IsPlaybackRateEnabledProperty); }
            set { SetValue(IsPlaybackRateEnabledProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the Forward PlaybackRate button is shown
        /// </summary>
        public bool IsPlaybackRateForwardButtonVisible
        {
            get { return (bool)GetValue(IsPlaybackRateForwardButtonVisibleProperty); }
            set { SetValue(IsPlaybackRateForwardButtonVisibleProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the Backward PlaybackRate button is shown
        /// </summary>
        public bool IsPlaybackRateBackwardButtonVisible
        {
            get { return (bool)GetValue(IsPlaybackRateBackwardButtonVisibleProperty); }
            set { SetValue(IsPlaybackRateBackwardButtonVisibleProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the FastForward button is shown
        /// </summary>
        public bool IsFastForwardButtonVisible
        {
            get { return (bool)GetValue(IsFastForwardButtonVisibleProperty); }
            set { SetValue(IsFastForwardButtonVisibleProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the FastForward button is enabled
        /// </summary>
        public bool IsFastForwardEnabled
        {
            get { return (bool)GetValue(IsFastForwardEnabledProperty); }
            set { SetValue(IsFastForwardEnabledProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the FastReward button is shown
        /// </summary>
        public bool IsFastRewindButtonVisible
        {
            get { return (bool)GetValue(IsFastRewindButtonVisibleProperty); }
            set { SetValue(IsFastRewindButtonVisibleProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the FastReward button is enabled
        /// </summary>
        public bool IsFastRewindEnabled
        {
            get { return (bool)GetValue(IsFastRewindEnabledProperty); }
            set { SetValue(IsFastRewindEnabledProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the Stop button is shown
        /// </summary>
        public bool IsStopButtonVisible
        {
            get { return (bool)GetValue(IsStopButtonVisibleProperty); }
            set { SetValue(IsStopButtonVisibleProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the Stop button is enabled
        /// </summary>
        public bool IsStopEnabled
        {
            get { return (bool)GetValue(IsStopEnabledProperty); }
            set { SetValue(IsStopEnabledProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the Screenshot button is shown
        /// </summary>
        public bool IsScreenshotButtonVisible
        {
            get { return (bool)GetValue(IsScreenshotButtonVisibleProperty); }
            set { SetValue(IsScreenshotButtonVisibleProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the Screenshot button is enabled
        /// </summary>
        public bool IsScreenshotEnabled
        {
            get { return (bool)GetValue(IsScreenshotEnabledProperty); }
            set { SetValue(IsScreenshotEnabledProperty, value); }
        }

        #region SphericalViewProperties
        /// <summary>
        /// Static, so one value is shared by every instance of this control.
        /// </summary>
        public static bool flagCanvasNeedToStart { get; set; }
        /// <summary>
        /// Set from outside and pushed into Camera360Tracking by SetCustomMESourceAsync; that
        /// method then resets both angles to the defaults.
        /// </summary>
        private double cameraAngleX;
        public double CameraAngleX
        {
            get { return cameraAngleX; }
            set { cameraAngleX = value; }
        }
        private double cameraAngleY; public double CameraAngleY
        {
            get { return cameraAngleY; }
            set { cameraAngleY = value; }
        }
        /// <summary>
        /// Written by SetCustomMESourceAsync just before a source swap and read back by
        /// OnMediaOpened; zeroed when the source is cleared.
        /// </summary>
        private TimeSpan savedPosition;
        public TimeSpan SavedPosition
        {
            get { return savedPosition; }
            set { savedPosition = value; }
        }
        #endregion

        /// <summary>
        /// Gets or sets whether the given source is a video stream
        /// </summary>
        public bool IsVideoStream
        {
            get { return (bool)GetValue(IsVideoStreamProperty); }
            set { SetValue(IsVideoStreamProperty, value); }
        }

        /// <summary>
        /// Gets or sets a uniform resource identifier (URI) to media file
        /// </summary>
        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        /// <summary>
        /// The file to open/play with custom media element
        /// </summary>
        public StorageFile SourceToPlay
        {
            get { return (StorageFile)GetValue(SourceToPlayProperty); }
            set { SetValue(SourceToPlayProperty, value); }
        }

        /// <summary>
        /// Async void because dependency property callbacks cannot be awaited; a non-null file
        /// loads through the non-forced SetSourceAsync overload.
        /// </summary>
        private static async void OnSourceToPlayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var playerControl = (CustomMediaElement2)d;
            if (playerControl.SourceToPlay != null)
            {
                await playerControl.SetSourceAsync(playerControl.SourceToPlay);
            }
            else
            {
                // Zeroing both positions before clearing means the next file opened through
                // OnMediaOpened starts at the beginning, not at the old file's offset.
                playerControl.Position = new TimeSpan(0);
                playerControl.SavedPosition = new TimeSpan(0);
                playerControl.customME.Stop();
                playerControl.customME.Source = null;
            }
        }
        /// <summary>
        /// The adaptive media source to open/play with custom media element
        /// </summary>
        public AdaptiveMediaSource StreamToPlay
        {
            get { return (AdaptiveMediaSource)GetValue(StreamToPlayProperty); }
            set { SetValue(StreamToPlayProperty, value); }
        }
        /// <summary>
        /// Unlike the file path, this callback needs no await; SetSourceAdaptiveMediaSource does
        /// its own dispatching.
        /// </summary>
        private static void OnStreamToPlayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var playerControl = (CustomMediaElement2)d;
            if (playerControl.StreamToPlay != null)
            {
                playerControl.SetSourceAdaptiveMediaSource(playerControl.StreamToPlay);
            }
            else
            {
                playerControl.Position = new TimeSpan(0);
                playerControl.SavedPosition = new TimeSpan(0);
                playerControl.customME.Stop();
                playerControl.customME.Source = null;
            }
        }

        /// <summary>
        /// MediaElement.Position does not raise INotifyPropertyChanged, so this callback forwards
        /// each change as a PropertyChanged for "Position".
        /// </summary>
        private void SetupComplexProperties()
        {
            customME.RegisterPropertyChangedCallback(MediaElement.PositionProperty, OnPositionPropertyChanged);
        }

        private void OnPositionPropertyChanged(DependencyObject sender, DependencyProperty dp)
        {
            OnPropertyChanged("Position");
        }
        #region SurfacePosition
        /// <summary>
        /// Gets or sets the surface position based in seconds
        /// </summary>
        public TimeSpan Position
        {
            // Reads and writes the inner element directly; the setter raises PropertyChanged
            // itself, and the position callback may raise it a second time.
            get { return (TimeSpan)customME.GetValue(MediaElement.PositionProperty); }
            set { customME.SetValue(MediaElement.PositionProperty, value); OnPropertyChanged("Position"); }
        }
        #endregion
        #region Events
        /// <summary>
        /// A delegate to handle media events
        /// </summary>
        public event ExceptionRoutedEventHandler MediaFailed;
        public event TypedEventHandler<MediaElement, PartialMediaFailureDetectedEventArgs> PartialMediaFailureDetected;
        public event RoutedEventHandler MediaEnded;

        /// <summary>
        /// Releases the thumbnail preview's hold on the media before the failure is forwarded;
        /// sender stays the inner element, not this control.
        /// </summary>
        private void MediaFailed_Event(object sender, ExceptionRoutedEventArgs e)
        {
            if (customTC != null && customTC.ThumbnailPreview != null)
            {
                customTC.ThumbnailPreview.ForceUnbind();
            }
            MediaFailed?.Invoke(sender, e);
        }
        /// <summary>
        /// Same cleanup as MediaFailed_Event before the partial failure is forwarded to subscribers
        /// of this control.
        /// </summary>
        private void PartialMediaFailureDetected_Event(MediaElement sender, PartialMediaFailureDetectedEventArgs e)
        {
            if (customTC != null && customTC.ThumbnailPreview != null)
            {
                customTC.ThumbnailPreview.ForceUnbind();
            }
            if (PartialMediaFailureDetected != null)
            {
                PartialMediaFailureDetected(sender, e);
            }
        }
        /// <summary>
        /// Forwards the inner element's end-of-media event with the inner element as sender.
        /// </summary>
        private void MediaEnded_Event(object sender, RoutedEventArgs e)
        {
            if (MediaEnded != null)
            {
                MediaEnded(sender, e);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns the CastingSource object for this CustomMediaElement.
        /// </summary>
        public CastingSource GetAsCastingSource()
        {
            // The casting source comes from the inner element, so it reflects whichever source
            // SetCustomMESourceAsync last applied.
            return customME.GetAsCastingSource();
        }
        /// <summary>
        /// Plays the media content that's referenced by the MediaElement object.
        /// </summary>
        public void Play()
        {
            customME.Play();
        }
        /// <summary>
        /// Pauses media that's currently being played.
        /// </summary>
        public void Pause()
        {
            customME.Pause();
        }
        /// <summary>
        /// Stops media that's currently playing or being loaded.
        /// </summary>
        public void Stop()
        {
            customME.Stop();
        }

        #region SourceLoaders

        /// <summary>
        /// Loads without forcing spherical mode; spherical detection then depends on
        /// IsSphericalViewEnabled.
        /// </summary>
        public IAsyncAction SetSourceAsync(IStorageFile storageFile)
        {
            return SetSourceAsync(storageFile, false);
        }
        /// <summary>
        /// Sets the media stream source.
        /// </summary>
        /// <param name="adaptiveMediaSource">The <see cref="AdaptiveMediaSource"/> containing the media.</param>
        public async void SetSourceAdaptiveMediaSource(AdaptiveMediaSource adaptiveMediaSource)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                try
                {
                    customME.SetMediaStreamSource(adaptiveMediaSource);
                    IsSourceLoaded = true;
                    IsVideoStream = true;
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }
        public bool IsSourceLoaded
        {
            get { return (bool)base.GetValue(IsSourceLoadedProperty); }
            set { base.SetValue(IsSourceLoadedProperty, value); }
        }
        /// <summary>
        /// Completes only when the whole load has finished, not when the dispatcher accepts it. A
        /// file that is already current keeps its composition, so only the source is re-applied.
        /// With forceSphericalViewMode the file is treated as 360 video without reading metadata.
        /// </summary>
        public IAsyncAction SetSourceAsync(IStorageFile storageFile, bool forceSphericalViewMode)
        {
            // A null file is rejected at once, synchronously, before anything is dispatched.
            if (storageFile == null)
            {
                throw new NullReferenceException("Storage file is null!");
            }

            // This is a reference comparison, so a second StorageFile object for the same path
            // counts as a new file and rebuilds the composition.
            if (currentStorageFile != storageFile)
            {
                // Clearing the composition here is what makes the dispatched step below rebuild
                // it.
                IsSourceLoaded = false;
                IsVideoStream = false;
                currentMediaComposition = null;
                customTC.ResetPlaybackRate();
            }
            // The source is set on the UI thread; the action ends once it is set, with the error
            // that stopped it, if any.
            Func<Task> setSource = async () =>
            {
                try
                {
                    // Waiting inside the try means the finally always releases the slot, even when
                    // building the composition throws.
                    await setSourceSemaphore.WaitAsync();

                    // Null after a file change or after an earlier failed build; for the same file
                    // with an existing composition, everything down to the catch is skipped.
                    if (currentMediaComposition == null)
                    {
                        // Recording the file here, not at the top, ties currentStorageFile to the
                        // composition built from it.
                        currentStorageFile = storageFile;
                        hasSetupSpherical = false;
                        IsInSphericalViewMode = false;
                        VideoHasSphericalMetadata = false;

                        // The order matters: setting IsSphericalViewEnabled resets
                        // IsInSphericalViewMode to false through its callback, so the mode must be
                        // set afterwards.
                        if (forceSphericalViewMode)
                        {
                            IsSphericalViewEnabled = true;
                            IsInSphericalViewMode = true;
                        }
                        else if (IsSphericalViewEnabled)
                        {
                            // Camera start values fall back to the defaults for every newly
                            // detected file until SetupSpherical replaces them from the metadata.
                            initialCameraX = DEFAULT_CAMERA_X;
                            initialCameraY = DEFAULT_CAMERA_Y;

                            metadata = await SphericalMetadataUtil.GetSphericalMetadataAsync(currentStorageFile);
                            if (metadata != null && metadata.IsSpherical)
                            {
                                // Lets the transport bar react to a 360 file; entering spherical
                                // mode is left to it or to later calls.
                                customTC.SetSpherical();
                            }
                        }

                        // The composition holds a single clip; SetCustomMESourceAsync, the
                        // screenshot methods and CapturePausedFrameWithoutEffectAsync all read
                        // Clips[0].
                        currentMediaComposition = new MediaComposition();
                        MediaClip clip = await MediaClip.CreateFromFileAsync(currentStorageFile);
                        currentMediaComposition.Clips.Add(clip);
                    }
                }
                catch (Exception)
                {
                    // On any failure in this block the composition is dropped. Outside spherical
                    // mode the error is swallowed, and SetCustomMESourceAsync falls back to
                    // playing the file as a plain stream. In spherical mode the mode is turned off
                    // and a FormatException faults the returned action, so the source is not
                    // applied.
                    currentMediaComposition = null;
                    if (IsInSphericalViewMode)
                    {
                        IsInSphericalViewMode = false;
                        throw new FormatException("This format doesnt support Spherical View!");
                    }
                }
                finally
                {
                    setSourceSemaphore.Release();
                }

                // Runs after the semaphore is released, so two concurrent loads can each apply a
                // source; whichever finishes last is the one shown.
                await SetCustomMESourceAsync();
                IsSourceLoaded = true;
            };
            // Dispatcher.RunAsync completes as soon as the lambda returns, which for an async
            // lambda is at its first await. The task is therefore captured here, and the
            // continuation hands it to Unwrap. The returned action thus waits for the whole load,
            // including its errors.
            Task settingSource = null;
            return Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => settingSource = setSource()).AsTask()
                .ContinueWith(dispatched => settingSource, TaskContinuationOptions.ExecuteSynchronously).Unwrap().AsAsyncAction();
        }
        #endregion
        #region DropPlay
        /// <summary>
        /// Gets or sets whether the drop play functionality enabled
        /// </summary>
        public bool IsDropPlay
        {
            // Raises PropertyChanged as well as the dependency property change, for bindings that
            // listen only to INotifyPropertyChanged.
            get { return (bool)base.GetValue(IsDropPlayProperty); }
            set
            {
                base.SetValue(IsDropPlayProperty, value);
                OnPropertyChanged("IsDropPlay");
            }
        }

        public event DragEventHandler DropPlayDragOver;
        /// <summary>
        /// A subscriber to DropPlayDragOver replaces the default handling entirely; otherwise any
        /// dragged content is offered as a copy, whatever its type.
        /// </summary>
        private void DropPlay_DragOver(object sender, DragEventArgs e)
        {
            if (DropPlayDragOver != null)
            {
                DropPlayDragOver(sender, e);
            }
            else
            {
                e.AcceptedOperation = DataPackageOperation.Copy;
                e.DragUIOverride.Caption = "Drop A Video File";
                e.DragUIOverride.IsCaptionVisible = false;
                e.DragUIOverride.IsContentVisible = true;
                e.DragUIOverride.IsGlyphVisible = false;
            }
        }
        public event DragEventHandler DropPlayDrop;
        /// <summary>
        /// A DropPlayDrop subscriber replaces the default. Otherwise only the first dropped item is
        /// used, and only when it is a file; folders and empty drops are ignored.
        /// </summary>
        private async void DropPlay_Drop(object sender, DragEventArgs e)
        {
            if (DropPlayDrop != null)
            {
                DropPlayDrop(sender, e);
            }
            else if (e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                var items = await e.DataView.GetStorageItemsAsync();
                if (items.Count > 0)
                {
                    var storageFile = items[0] as StorageFile;
                    if (storageFile != null)
                    {
                        await SetSourceAsync(storageFile);
                        // Plays even when AutoPlay is false; with AutoPlay true, OnMediaOpened
                        // also calls Play, which has no further effect on a playing element.
                        customME.Play();
                    }
                }
            }
        }
        #endregion
        #region MultiSphericalViewMode
        public bool IsMultiSphericalViewEnabled
        {
            get { return (bool)base.GetValue(IsMultiSphericalViewEnabledProperty); }
            set { base.SetValue(IsMultiSphericalViewEnabledProperty, value); }
        }
        private static void IsMultiSphericalViewEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomMediaElement2 playerControl = (CustomMediaElement2)d;
            // A boxed bool turns into "True" or "False" as a string, so only a change to false
            // drops the active multi view mode.
            if (e.NewValue.ToString() == "False")
            {
                playerControl.IsInMultiSphericalViewMode = false;
            }
        }
        /// <summary>
        /// Gets or sets whether the spherical view mode is available
        /// </summary>
        public bool IsMultiSphericalViewButtonVisible
        {
            get { return (bool)base.GetValue(IsMultiSphericalViewButtonVisibleProperty); }
            set { base.SetValue(IsMultiSphericalViewButtonVisibleProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the player is in spherical view mode.
        /// </summary>
        public bool IsInMultiSphericalViewMode
        {
            get { return (bool)base.GetValue(IsInMultiSphericalViewModeProperty); }
            // Private setter; callers change it through StartMultiSphericalViewAsync and
            // StopMultiSphericalViewAsync, and the spherical callbacks can force it off.
            private set { base.SetValue(IsInMultiSphericalViewModeProperty, value); }
        }
        /// <summary>
        /// Re-measuring lets the transport bar lay out its buttons again for the new mode.
        /// </summary>
        private static void OnIsInMultiSphericalViewModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomMediaElement2 cme = (CustomMediaElement2)d;
            if (cme.IsInMultiSphericalViewModeChanged != null)
            {
                cme.IsInMultiSphericalViewModeChanged(cme, new BooleanEventArgs((bool)e.NewValue));
            }
            cme.customTC.InvalidateMeasure();
        }
        public event EventHandler<BooleanEventArgs> IsInMultiSphericalViewModeChanged;
        /// <summary>
        /// Multi view is only entered from spherical mode; in either case the source is re-applied,
        /// which re-plays the file as a plain stream when spherical mode is off.
        /// </summary>
        public IAsyncAction StartMultiSphericalViewAsync()
        {
            if (IsInSphericalViewMode)
                IsInMultiSphericalViewMode = true;
            return SetCustomMESourceAsync().AsAsyncAction();
        }
        /// <summary>
        /// Leaves multi view but keeps spherical mode, so the re-applied source uses the
        /// single-view effect.
        /// </summary>
        public IAsyncAction StopMultiSphericalViewAsync()
        {
            IsInMultiSphericalViewMode = false;
            return SetCustomMESourceAsync().AsAsyncAction();
        }
        #endregion

        #region SphericalViewMode
        /// <summary>
        /// Set to true only by SetupSpherical and reset to false each time a new composition is
        /// built.
        /// </summary>
        internal bool VideoHasSphericalMetadata { get; set; }
        public bool IsSphericalViewEnabled
        {
            get { return (bool)base.GetValue(IsSphericalViewEnabledProperty); }
            set { base.SetValue(IsSphericalViewEnabledProperty, value); }
        }
        /// <summary>
        /// Turning spherical view on or off both leave spherical mode; the caller must start the
        /// mode again to re-enter it.
        /// </summary>
        private static void IsSphericalViewEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomMediaElement2 playerControl = (CustomMediaElement2)d;
            playerControl.IsInSphericalViewMode = false;
        }
        /// <summary>
        /// Gets or sets whether the spherical view mode is available
        /// </summary>
        public bool IsSphericalViewButtonVisible
        {
            get { return (bool)base.GetValue(IsSphericalViewButtonVisibleProperty); }
            set { base.SetValue(IsSphericalViewButtonVisibleProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether the player is in spherical view mode.
        /// </summary>
        public bool IsInSphericalViewMode
        {
            get { return (bool)base.GetValue(IsInSphericalViewModeProperty); }
            private set { base.SetValue(IsInSphericalViewModeProperty, value); }
        }
        /// <summary>
        /// Leaving spherical mode always drops multi view first, so multi view can never stay on
        /// without spherical mode.
        /// </summary>
        private static void OnIsInSphericalViewModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomMediaElement2 playerControl = (CustomMediaElement2)d;
            if (!((bool)e.NewValue))
                playerControl.IsInMultiSphericalViewMode = false;
            if (playerControl.IsInSphericalViewModeChanged != null)
            {
                playerControl.IsInSphericalViewModeChanged(playerControl, new BooleanEventArgs((bool)e.NewValue));
            }
        }
        /// <summary>
        /// Returns whatever bitmap the shared property set holds under CanvasLastBitmap, or null
        /// while that key is absent.
        /// </summary>
        internal CanvasBitmap GetLastBitmapFromPlayingVideo()
        {
            if (_effectConfiguration.ContainsKey("CanvasLastBitmap"))
            {
                return (CanvasBitmap)_effectConfiguration["CanvasLastBitmap"];
            }
            else
            {
                return null;
            }
        }
        #region ConfigurationChanges
        /// <summary>
        /// Marks a self-triggered seek so that OnSeekCompleted skips its paused-frame handling
        /// exactly once.
        /// </summary>
        private bool isCleaningMETexture = false;
        /// <summary>
        /// Seeking to the current position changes nothing in playback but produces a
        /// SeekCompleted, which clears the flag set here. ReturningFromPause is set to
        /// PausedStageOne in the shared set.
        /// </summary>
        internal IAsyncAction ForceCleanTextureAndCameraPositionAsync()
        {
            return Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                isCleaningMETexture = true;
                _effectConfiguration["ReturningFromPause"] = PlaybackState.PausedStageOne;
                customME.Position = customME.Position;
            });
        }

        /// <summary>
        /// Copies the camera angles as floats into SpinX and SpinY of the set handed to the 360
        /// effect definitions.
        /// </summary>
        private void OnCameraUpdated(object sender, CameraUpdateEventArgs e)
        {
            _effectConfiguration["SpinX"] = (float)e.Value.X;
            _effectConfiguration["SpinY"] = (float)e.Value.Y;
        }
        private void OnSizeChanged(object sender, Windows.UI.Xaml.SizeChangedEventArgs e)
        {
            UpdateWindowSizeMetrics();
        }
        /// <summary>
        /// A seek that ForceCleanTextureAndCameraPositionAsync started only clears its flag. For
        /// other seeks in single spherical view while paused or stopped, the last bitmap is given
        /// to the pause camera view and ReturningFromPause is set.
        /// </summary>
        private void OnSeekCompleted(object sender, RoutedEventArgs e)
        {
            if (isCleaningMETexture)
            {
                isCleaningMETexture = false;
            }
            else
            {
                if (IsInSphericalViewMode && !IsInMultiSphericalViewMode)
                {
                    if (customME.CurrentState == MediaElementState.Paused ||
                            customME.CurrentState == MediaElementState.Stopped)
                    {
                        customTC.Camera360Pause.SetBitmap(GetLastBitmapFromPlayingVideo());
                        _effectConfiguration["ReturningFromPause"] = PlaybackState.PausedStageOne;
                    }
                }
            }
        }
        /// <summary>
        /// Puts the camera back to the start angles of the current file, such as heading 180 and
        /// pitch 0 when no metadata gave others, and stops so playback can restart from the
        /// beginning.
        /// </summary>
        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            _effectConfiguration["SpinX"] = (float)initialCameraX;
            _effectConfiguration["SpinY"] = (float)initialCameraY;
            customME.Stop();
        }
        public event EventHandler<BooleanEventArgs> IsInSphericalViewModeChanged;
        /// <summary>
        /// Enters spherical mode and re-applies the source. Without a composition, for example
        /// after a failed build, the plain-stream branch runs and turns the mode off again.
        /// </summary>
        public IAsyncAction StartSphericalViewAsync()
        {
            IsInSphericalViewMode = true;
            return SetCustomMESourceAsync().AsAsyncAction();
        }
        /// <summary>
        /// Leaving the mode also leaves multi view through the change callback; re-applying then
        /// plays the file as a plain stream.
        /// </summary>
        public IAsyncAction StopSphericalViewAsync()
        {
            IsInSphericalViewMode = false;
            return SetCustomMESourceAsync().AsAsyncAction();
        }
        /// <summary>
        /// The effect gets the transport bar's size, not the inner element's; outside spherical
        /// mode nothing is written.
        /// </summary>
        private void UpdateWindowSizeMetrics()
        {
            if (IsInSphericalViewMode)
            {
                _effectConfiguration["Height"] = (float)customTC.ActualHeight;
                _effectConfiguration["Width"] = (float)customTC.ActualWidth;
            }
        }
        #endregion
        /// <summary>
        /// Applies the current source to the inner element: the composition with a 360 effect in
        /// spherical mode, otherwise a fresh read stream of currentStorageFile. With neither a
        /// composition in spherical mode nor a file, only the effects are cleared, the position
        /// saved and AutoPlay turned off.
        /// </summary>
        private async Task SetCustomMESourceAsync()
        {
            // Effects are stripped first so that repeated calls never stack a second 360 effect on
            // the stored clip.
            if (currentMediaComposition != null && currentMediaComposition.Clips.Count > 0 && currentMediaComposition.Clips[0].VideoEffectDefinitions.Count > 0)
            {
                currentMediaComposition.Clips[0].VideoEffectDefinitions.Clear();
            }

            // OnMediaOpened seeks back to this value once the new source opens.
            savedPosition = Position;
            customME.AutoPlay = false;

            if (IsInSphericalViewMode && currentMediaComposition != null)
            {
                // The effect goes onto a clone that then replaces the stored clip. The stored clip
                // thus carries the current effect until the next call strips it above.
                var clip = currentMediaComposition.Clips[0].Clone();
                UpdateWindowSizeMetrics();
                if (customTC.Camera360Tracking != null)
                {
                    // The tracking view receives the caller's angles, which are then reset here to
                    // the defaults.
                    customTC.Camera360Tracking.CameraAngleX = CameraAngleX;
                    customTC.Camera360Tracking.CameraAngleY = CameraAngleY;
                    customTC.Camera360Tracking.HideFourDirectionsButton();
                }
                CameraAngleX = DEFAULT_CAMERA_X;
                CameraAngleY = DEFAULT_CAMERA_Y;
                if (!IsInMultiSphericalViewMode)
                {
                    // Single view and multi view differ only in the effect class; both share
                    // _effectConfiguration, so camera and size values written later reach
                    // whichever is active.
                    clip.VideoEffectDefinitions.Add(new VideoEffectDefinition(typeof(SingleView360Effect).FullName, _effectConfiguration));
                }
                else
                {
                    clip.VideoEffectDefinitions.Add(new VideoEffectDefinition(typeof(MultiView360Effect).FullName, _effectConfiguration));
                }
                currentMediaComposition.Clips.Clear();
                currentMediaComposition.Clips.Add(clip);
                // Fill stretches the rendered frame over the whole element; the plain-stream
                // branch clears this back to the element's default.
                customME.Stretch = Windows.UI.Xaml.Media.Stretch.Fill;
                // Each call builds a new media stream source from the composition, which triggers
                // MediaOpened again.
                customME.SetMediaStreamSource(currentMediaComposition.GenerateMediaStreamSource());
            }
            else if (currentStorageFile != null)
            {
                // A new stream is opened on every call, even for the same file, since the previous
                // one is handed off and later disposed.
                IRandomAccessStream stream = await currentStorageFile.OpenAsync(FileAccessMode.Read);
                customME.SetSource(stream, currentStorageFile.FileType);
                // Playing the plain file always leaves spherical mode, which also drops multi view
                // and raises the mode-changed events.
                IsInSphericalViewMode = false;
                customME.ClearValue(MediaElement.StretchProperty);
                if (customTC.ThumbnailPreview != null)
                {
                    // The preview reads the same stream as playback, which is why that stream
                    // stays open until the next file stream replaces it.
                    customTC.ThumbnailPreview.Initialize(this, stream);
                    customTC.ThumbnailPreview.IsThumbnailPreviewEnabled = IsThumbnailPreviewEnabled;
                }
                // The previous file's stream is closed once nothing plays or previews from it.
                currentStream?.Dispose();
                currentStream = stream;
            }
        }

        #endregion
        #endregion
        public bool IsThumbnailPreviewEnabled
        {
            // Reports false on ARM whatever value is stored; the stored value is what XAML sets.
            get { return !AppLocalSettings.IsARMArchitecture && (bool)GetValue(IsThumbnailPreviewEnabledProperty); }
            set { SetValue(IsThumbnailPreviewEnabledProperty, value); }
        }
        /// <summary>
        /// Pushes the new stored value into the preview right away; SetCustomMESourceAsync applies
        /// it again for each new file.
        /// </summary>
        private static void IsThumbnailPreviewEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs eventArgs)
        {
            CustomMediaElement2 cme = (CustomMediaElement2)source;
            bool isEnabled = (bool)eventArgs.NewValue;
            if (cme.customTC != null && cme.customTC.ThumbnailPreview != null)
            {
                cme.customTC.ThumbnailPreview.IsThumbnailPreviewEnabled = isEnabled;
            }
        }

        /// <summary>
        /// Backing field for the flag below, kept in sync with the system controls.
        /// </summary>
        bool isSystemMediaTransportControlsEnabled = false;
        public bool IsSystemMediaTransportControlsEnabled
        {
            get { return this.isSystemMediaTransportControlsEnabled; }
            // Enabling sets the four system flags and subscribes to the buttons; disabling clears
            // them and unsubscribes. Each true assignment adds another subscription.
            set
            {
                this.isSystemMediaTransportControlsEnabled = value;
                SystemControls.IsEnabled = value;
                SystemControls.IsPlayEnabled = value;
                SystemControls.IsPauseEnabled = value;
                SystemControls.IsStopEnabled = value;
                if (value)
                {
                    SystemControls.ButtonPressed += SystemMediaControls_OnButtonPressed;
                }
                else
                {
                    SystemControls.ButtonPressed -= SystemMediaControls_OnButtonPressed;
                }
            }
        }

        /// <summary>
        /// The system raises ButtonPressed away from the UI thread, so the call to the inner
        /// element is marshalled through the Dispatcher; buttons other than play, pause and stop
        /// are ignored.
        /// </summary>
        private async void SystemMediaControls_OnButtonPressed(SystemMediaTransportControls sender, SystemMediaTransportControlsButtonPressedEventArgs args)
        {
            await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                switch (args.Button)
                {
                    case SystemMediaTransportControlsButton.Play:
                        customME.Play();
                        break;
                    case SystemMediaTransportControlsButton.Pause:
                        customME.Pause();
                        break;
                    case SystemMediaTransportControlsButton.Stop:
                        customME.Stop();
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Mirrors the inner element's state into the system controls. States such as Opening or
        /// Buffering leave the reported status unchanged.
        /// </summary>
        private void OnCurrentStateChanged(object sender, RoutedEventArgs e)
        {
            switch (customME.CurrentState)
            {
                case MediaElementState.Playing:
                    SystemControls.PlaybackStatus = MediaPlaybackStatus.Playing;
                    break;
                case MediaElementState.Paused:
                    // A pause at position zero also resets the transport bar's playback rate.
                    if (customME.Position == TimeSpan.Zero)
                        customTC.ResetPlaybackRate();

                    SystemControls.PlaybackStatus = MediaPlaybackStatus.Paused;
                    break;
                case MediaElementState.Stopped:
                    SystemControls.PlaybackStatus = MediaPlaybackStatus.Stopped;
                    break;
                case MediaElementState.Closed:
                    SystemControls.PlaybackStatus = MediaPlaybackStatus.Closed;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Null result when no composition exists or when thumbnail extraction throws.
        /// </summary>
        public IAsyncOperation<ImageStream> GetScreenshotAsync()
        {
            var task = GetScreenshotHelper();
            return task?.AsAsyncOperation();
        }
        private async Task<ImageStream> GetScreenshotHelper()
        {
            try
            {
                if (currentMediaComposition != null && currentMediaComposition.Clips.Count > 0)
                {
                    var position = this.customME.Position;
                    // Duration is truncated to whole seconds and the position clamped to it. For
                    // example, a 2:05.750 composition gives 2:05, so a position of 2:05.600 is
                    // taken as 2:05.
                    var duration = new TimeSpan(currentMediaComposition.Duration.Hours, currentMediaComposition.Duration.Minutes, currentMediaComposition.Duration.Seconds);
                    if (position >= duration)
                    {
                        position = duration;
                    }
                    // The frame size comes from the composition's default encoding profile; it is
                    // computed twice, once per dimension.
                    var height = (int)currentMediaComposition.CreateDefaultEncodingProfile().Video.Height;
                    var width = (int)currentMediaComposition.CreateDefaultEncodingProfile().Video.Width;
                    // Renders the frame from the composition itself, whose stored clip may carry
                    // the current 360 effect.
                    return await currentMediaComposition.GetThumbnailAsync(position, width, height,
                    VideoFramePrecision.NearestFrame);
                }
            }
            catch (Exception)
            {
                // Ignored
            }
            
            return null;
        }
        /// <summary>
        /// Method to capture "real content" of the video independently of selected effects, this method needs to be called when the VideoPlayer is paused.
        /// </summary>
        /// <returns>Screenshot of the video without effects.</returns>
        public IAsyncOperation<ImageStream> CapturePausedFrameWithoutEffectAsync()
        {
            // Position is read here on the calling thread because dependency properties cannot be
            // read from the thread-pool task below.
            var position = customME.Position;
            return Task.Run(async () =>
            {
                ImageStream frameThumbnail = null;
                if (currentMediaComposition != null)
                {
                    // Effects are cleared on a clone so the composition that is playing keeps its
                    // 360 effect.
                    var composition = currentMediaComposition.Clone();
                    composition.Clips[0].VideoEffectDefinitions.Clear();
                    // The frame is always requested at 3840 by 1920, a 2:1 size, whatever the
                    // source dimensions; it is null without a composition.
                    frameThumbnail = await composition.GetThumbnailAsync(position, 3840, 1920, VideoFramePrecision.NearestFrame);
                }
                return frameThumbnail;
            }).AsAsyncOperation();
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// The token table and the dictionary track the screenshot handlers that are forwarded to
        /// the transport bar.
        /// </summary>
        private EventRegistrationTokenTable<EventHandler<ScreenshotEventArgs>> _eventTokenTable;
        /// <summary>
        /// Maps each token to its handler; it is used to reject duplicate adds and to find a
        /// handler again on removal.
        /// </summary>
        private Dictionary<EventRegistrationToken, EventHandler<ScreenshotEventArgs>> _eventTokenDictionary;
        public event EventHandler<ScreenshotEventArgs> ScreenshotButtonTapped
        {
            add
            {
                // Delegates compare by target and method, so adding the same handler twice
                // subscribes it only once.
                if (_eventTokenDictionary.ContainsValue(value))
                {
                    return;
                }
                else
                {
                    customTC.ScreenshotButtonTapped += value;
                    var token = _eventTokenTable.AddEventHandler(value);
                    _eventTokenDictionary.Add(token, value);
                }
            }
            // Removing an unknown handler does nothing. A known one is unsubscribed from the
            // transport bar, and its first matching dictionary entry is dropped.
            remove
            {
                if (_eventTokenDictionary.ContainsValue(value))
                {
                    customTC.ScreenshotButtonTapped -= value;
                    _eventTokenDictionary.Remove(_eventTokenDictionary.First(p => p.Value == value).Key);
                }
            }
        }
        #endregion

    }
}
