using System;
using System.Threading.Tasks;
using System.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Media;
using CyleVel.Controls;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.Resources;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.UI.ViewManagement;
using CyleVel.Util;

namespace CyleVel
{
    /// <summary>
    /// Custom implementation of MediaTransportControls with spherical view, playback rate, screenshot and full window buttons.
    /// </summary>
    internal sealed partial class CustomMediaTransportControls2 : MediaTransportControls, ICustomMediaTransportControlsClass
    {
        // Template parts
        private AppBarButton playPauseButton; // AppBarButton for play pause
        private AppBarToggleButton sphericalModeButton; //AppBarButton for spherical mode
        private AppBarToggleButton multiSphericalModeButton; // AppBarToggleButton for multi spherical mode
        private AppBarButton playbackRateForwardButton; //AppBarButton for playback rate
        private AppBarButton screenshotButton; //AppBarButton for screenshot of the current position
        private AppBarButton fastForwardButton; //AppBarButton for fast forward buton
        private AppBarButton fastRewindButton; //AppBarButton for fast rewind buton
        private Grid MultiSphericalSelectionGrid; // Grid showing the optional buttons for Multi Spherical View
        private Button MultiSpherical_0_0_Quarter_Button; // The first button for Multi Spherical View
        private Button MultiSpherical_0_1_Quarter_Button; // The second button for Multi Spherical View
        private Button MultiSpherical_1_0_Quarter_Button; // The third button for Multi Spherical View
        private Button MultiSpherical_1_1_Quarter_Button; // The fourth button for Multi Spherical View
        private AppBarButton fullWindowNewButton; //AppBarButton for full window button
        private ResourceLoader res; // Resource loader to get tradutions
        private Grid RootGrid; // The root XAML grid of the control
        DispatcherTimer Timer { get;  set; } // Timer to display/hide the UX elements

        private bool setSphericalMode = false; // Flag if spherical mode must be enabled at some point

        private MediaElement _mediaElement; // The controlled media element
        private CustomMediaElement2 customMediaElement; // The controlled custom media element
        private ThumbnailPreviewControl _thumbnailPreview; // The thumbnail preview shown over the slider

        /// <summary>
        /// Gets or sets the media element to be controlled.
        /// </summary>
        public MediaElement MediaElement
        {
            get
            {
                return _mediaElement;
            }
            set
            {
                _mediaElement = value; // Store the media element

                _mediaElement.CurrentStateChanged += OnMediaElementCurrentStateChanged; // Listener for when the state of the media element changes
            }
        }

        /// <summary>
        /// Gets or sets the custom media element to be controlled.
        /// </summary>
        public CustomMediaElement2 CustomMediaElement
        {
            get
            {
                return customMediaElement;
            }
            set
            {
                customMediaElement = value; // Store the media element

                // Assigning MediaElement subscribes to its state changes. Setting this property
                // repeatedly adds duplicate handlers.
                MediaElement = customMediaElement.MediaElement; // Get the media element from the custom media element containing

                // The spherical button may not exist yet before the template is applied. In that
                // case its DataContext is left unset here.
                if (sphericalModeButton != null)
                {
                    sphericalModeButton.DataContext = customMediaElement;
                }

                customMediaElement.IsInSphericalViewModeChanged += OnIsInSphericalViewModeChanged; // Listener for when spherical mode changes
            }
        }

        public ThumbnailPreviewControl ThumbnailPreview
        {
            get
            {
                // Looked up lazily and cached. The result stays null and is retried on each access
                // until the template supplies the part.
                if (_thumbnailPreview == null)
                {
                    _thumbnailPreview = GetTemplateChild<ThumbnailPreviewControl>("thumbnailPreview");
                }
                return _thumbnailPreview;
            }
        }

        // Dependacy property to control if the screenshot button is enabled
        private static readonly DependencyProperty IsScreenshotEnabledProperty = DependencyProperty.Register(nameof(IsScreenshotEnabled), typeof(bool), typeof(CustomMediaTransportControls2), new PropertyMetadata(default(bool)));

        /// <summary>
        /// Gets or sets if screenshot button is enabled or not.
        /// </summary>
        public bool IsScreenshotEnabled
        {
            get => (bool)GetValue(IsScreenshotEnabledProperty);
            set => SetValue(IsScreenshotEnabledProperty, value);
        }

        private async void OnMediaElementCurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // Spherical setup is deferred until the media element reports a state change.
            // SetSpherical only raises the flag, and the flag is consumed once.
            if (setSphericalMode)
            {
                customMediaElement.SetupSpherical(); // Setup spherical mode in the custom media element layer
                setSphericalMode = false;
            }

            await UpdateSphericalStatesAsync(); // Update visuals
        }

        public void SetSpherical()
        {
            setSphericalMode = true;
        }

        protected override async void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Setup tooltips for buttons
            ToolTipService.SetToolTip(GetTemplateChild<AppBarButton>("PlaybackRateForwardButton"), res.GetString("PC_GALLERY_CustomMediaElement_ForwardRateTitle"));
            ToolTipService.SetToolTip(GetTemplateChild<AppBarButton>("ScreenshotButton"), res.GetString("PC_GALLERY_CustomMediaElement_ScreenshotTitle"));
            ToolTipService.SetToolTip(GetTemplateChild<AppBarToggleButton>("SphericalModeButton"), res.GetString("PC_GALLERY_CustomMediaElement_SphericalModeTitle"));
            ToolTipService.SetToolTip(GetTemplateChild<AppBarToggleButton>("MultiSphericalModeButton"), res.GetString("PC_GALLERY_CustomMediaElement_MultiSphericalModeTitle"));
            ToolTipService.SetToolTip(GetTemplateChild<AppBarButton>("FullWindowNewButton"), res.GetString("PC_GALLERY_CustomMediaElement_FullScreenTitle"));

            //Setup tooltip for the slider
            Slider progressSlider = GetTemplateChild<Slider>("ProgressSlider");
            if (progressSlider != null)
            {
                // Removes the slider's default value tooltip, because the thumbnail preview takes
                // its place.
                ToolTipService.SetToolTip(progressSlider, null);
                ThumbnailPreview.SetSliderControl(progressSlider); // Subscribe for scrubbing updates
                progressSlider.PointerEntered += ProgressSliderPointerEntered;
                progressSlider.PointerExited += ProgressSliderPointerExited;
                // The video is paused while scrubbing and resumed when the manipulation ends. Play
                // is always called on completion, even if the video was paused before scrubbing
                // started.
                progressSlider.ManipulationStarted += ProgressSliderManipulationStarted;
                progressSlider.ManipulationCompleted += ProgressSliderManipulationCompleted;
            }

            // The thumbnail stream is opened only when a file is already known at template time.
            // Sources set later do not get a preview from this path.
            if (customMediaElement != null && customMediaElement.IsThumbnailPreviewEnabled && customMediaElement.currentStorageFile != null)
            {
                IRandomAccessStream thumbnailStream = await customMediaElement.currentStorageFile.OpenAsync(Windows.Storage.FileAccessMode.Read); // Open stream to the file for the thumbnail
                ThumbnailPreview.Initialize(customMediaElement, thumbnailStream);
                ThumbnailPreview.IsThumbnailPreviewEnabled = true;
            }

            // Get the play pause button
            playPauseButton = GetTemplateChild<AppBarButton>("PlayPauseButton");

            if (playPauseButton != null)
            {
                // Get rid the tapped event
                playPauseButton.Tapped += (object sender, TappedRoutedEventArgs e) =>
                {
                   e.Handled=true;
                };

            }
            Camera360Tracking = GetTemplateChild<Camera360TrackingControl>("CameraTracking");
            if (Camera360Tracking != null)
            {
                Camera360Tracking.CameraUpdated += OnCameraUpdated;
            }

            sphericalModeButton = GetTemplateChild<AppBarToggleButton>("SphericalModeButton"); // Get the spherical mode button
            if (sphericalModeButton != null)
            {
                 sphericalModeButton.Tapped += OnSphericalModeBtnTapped;
            }


            multiSphericalModeButton = GetTemplateChild<AppBarToggleButton>("MultiSphericalModeButton"); // Get the multi spherical mode button
            if (multiSphericalModeButton != null)
            {
                multiSphericalModeButton.Tapped += OnMultiSphericalModeBtnTapped;
            }

            MultiSphericalSelectionGrid = GetTemplateChild<Grid>("MultiSphericalSelectionButtons");
            MultiSpherical_0_0_Quarter_Button = GetTemplateChild<Button>("MultiSpherical_0_0_Quarter_Button");
            if (MultiSpherical_0_0_Quarter_Button != null)
            {
                MultiSpherical_0_0_Quarter_Button.Tapped += OnMultiSphericalSelectionBtnTapped;
            }
            MultiSpherical_0_1_Quarter_Button = GetTemplateChild<Button>("MultiSpherical_0_1_Quarter_Button");
            if (MultiSpherical_0_1_Quarter_Button != null)
            {
                MultiSpherical_0_1_Quarter_Button.Tapped += OnMultiSphericalSelectionBtnTapped;
            }
            MultiSpherical_1_0_Quarter_Button = GetTemplateChild<Button>("MultiSpherical_1_0_Quarter_Button");
            if (MultiSpherical_1_0_Quarter_Button != null)
            {
                MultiSpherical_1_0_Quarter_Button.Tapped += OnMultiSphericalSelectionBtnTapped;
            }
            MultiSpherical_1_1_Quarter_Button = GetTemplateChild<Button>("MultiSpherical_1_1_Quarter_Button");
            if (MultiSpherical_1_1_Quarter_Button != null)
            {
                MultiSpherical_1_1_Quarter_Button.Tapped += OnMultiSphericalSelectionBtnTapped;
            }
            Camera360Pause = GetTemplateChild<Camera360PauseControl>("PausedSpherical");

            // Get the playback rate button
            playbackRateForwardButton = GetTemplateChild<AppBarButton>("PlaybackRateForwardButton");
            screenshotButton = GetTemplateChild<AppBarButton>("ScreenshotButton");
            fastForwardButton = GetTemplateChild<AppBarButton>("FastForwardButton");
            fastRewindButton = GetTemplateChild<AppBarButton>("FastRewindButton");
            if (playbackRateForwardButton != null)
            {
                playbackRateForwardButton.Tapped += ChangePlaybackRate_Tap;
            }

            // Get the full window button
            fullWindowNewButton = GetTemplateChild<AppBarButton>("FullWindowNewButton");
            if (fullWindowNewButton != null)
            {
                fullWindowNewButton.Tapped += OnFullWindowsBtnTapped;
            }

            // Keep track when the window goes full screen
            ApplicationView view = ApplicationView.GetForCurrentView();
            // The icon and tooltip follow full-screen changes made by any means, not only by this
            // button.
            view.VisibleBoundsChanged -= OnVisibleBoundsChanged;
            view.VisibleBoundsChanged += OnVisibleBoundsChanged;

            // If the screenshot button was set, add the tap event handler
            if (screenshotButton != null)
            {
                screenshotButton.Tapped += ScreenshotButton_Tap;
            }
            
            //Get control panel
            Grid controlPanelGrid = GetTemplateChild<Grid>("ControlPanelGrid");
            if (controlPanelGrid != null)
            {
                // Stops presses on the control bar from reaching elements underneath.
                controlPanelGrid.PointerPressed += (s, e) => { e.Handled = true; };
            }

            // Get root grid
            RootGrid = GetTemplateChild<Grid>("RootGrid");
            if (RootGrid != null)
            {
                RootGrid.PointerExited += RootGrid_PointerExited;
                RootGrid.PointerMoved += RootGrid_PointerMoved;
                
            }

            //Timer for Control Panel
            Timer.Tick += Timer_Tick;

            // Gives the optional buttons automatic width when no custom media element is attached
            // yet. UpdateCustomButtonsVisibility recomputes the widths on the next measure pass
            // anyway.
            if(CustomMediaElement==null)
            {
                if (sphericalModeButton != null)
                {
                    sphericalModeButton.Width = double.NaN;
                }
                if (multiSphericalModeButton != null)
                {
                    multiSphericalModeButton.Width = double.NaN;
                }
                if (playbackRateForwardButton != null)
                {
                    playbackRateForwardButton.Width = double.NaN;
                }
                if (screenshotButton != null)
                {
                    screenshotButton.Width = double.NaN;
                }
                if (MultiSpherical_0_0_Quarter_Button != null)
                {
                    MultiSpherical_0_0_Quarter_Button.Width = double.NaN;
                }
                if (MultiSpherical_0_1_Quarter_Button != null)
                {
                    MultiSpherical_0_1_Quarter_Button.Width = double.NaN;
                }
                if (MultiSpherical_1_0_Quarter_Button != null)
                {
                    MultiSpherical_1_0_Quarter_Button.Width = double.NaN;
                }
                if (MultiSpherical_1_1_Quarter_Button != null)
                {
                    MultiSpherical_1_1_Quarter_Button.Width = double.NaN;
                }
                if (fullWindowNewButton != null)
                {
                    fullWindowNewButton.Width = double.NaN;
                }
            }
        }

        /// <summary>
        /// Called when the Slider is manipulated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProgressSliderManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
        {
            customMediaElement?.Play();
        }

        /// <summary>
        /// Called when the Slider is manipulated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProgressSliderManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
        {
            customMediaElement?.Pause();
        }
 


        /// <summary>
        /// Called when the pointer left the progress Slider element
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProgressSliderPointerExited(object sender, PointerRoutedEventArgs e)
        {
            StartTimer();
        }

        /// <summary>
        /// Called when the pointer hovered the progress Slider element
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProgressSliderPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // Hovering the seek bar keeps the panel visible by stopping the timer.
            Timer.Stop();
        }

        void Timer_Tick(object sender, object e)
        {
            // The timer is one-shot: it stops on the first tick and fades the panel out.
            Timer.Stop();
            VisualStateManager.GoToState(this, "ControlPanelFadeOut", true);
            
        }

        /// <summary>
        /// Called when a mouse or touch hit the display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RootGrid_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            // Any pointer movement shows the panel and restarts the countdown.
            VisualStateManager.GoToState(this, "ControlPanelFadeIn", true);
            StartTimer();
        }
        /// <summary>
        /// Called when a mouse or touch uses the display 
        /// </summary>
        private void StartTimer()
        {
            // The hide timer only runs during playback, so the controls stay visible while paused.
            if (MediaElement?.CurrentState == Windows.UI.Xaml.Media.MediaElementState.Playing)
            {
                Timer.Start();
            }
        }
        /// <summary>
        /// Called when the mouse pointer leaves the focus of the control media grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RootGrid_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            // Starts the timer unconditionally, unlike StartTimer. Leaving the control hides the
            // panel even when not playing.
            Timer.Start();
        }

        /// <summary>
        /// Called when the application visible bounds change. This is used to know when the application goes full screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnVisibleBoundsChanged(ApplicationView sender, object args)
        {
            BitmapIcon icon = new BitmapIcon();


            // Check if the app is already full screen
            if (ApplicationView.GetForCurrentView().IsFullScreenMode)
            {
                // Update UI and strings to leave full screen mode
                ToolTipService.SetToolTip(fullWindowNewButton, res.GetString("PC_GALLERY_CustomMediaElement_ExitFullScreenTitle"));

                // Build icon from resource
                icon.UriSource = new System.Uri("ms-appx:///Assets/ic_video_control_exitfull_n.png");
            }
            else
            {
                // Update UI and strings to go full screen
                ToolTipService.SetToolTip(fullWindowNewButton, res.GetString("PC_GALLERY_CustomMediaElement_FullScreenTitle"));
                // Build icon from resource
                icon.UriSource = new System.Uri("ms-appx:///Assets/ic_video_control_full_n.png");
            }

            // Set icon to button
            fullWindowNewButton.Icon = icon;

        }
        /// <summary>
        /// Updates visibilities of optional buttons if available. If the buttons are not supported, they are not shown.
        /// Called on every measure pass, so the buttons keep their visibility when the layout changes.
        /// </summary>
        public void UpdateCustomButtonsVisibility()
        {
            if (CustomMediaElement != null)
            {
                if (sphericalModeButton != null)
                {
                    // Collapsed to zero width when the video carries spherical metadata and is not
                    // a stream. Otherwise it is shown whenever the media element allows it. NaN
                    // restores automatic width, so the button sizes to its content.
                    sphericalModeButton.Width = CustomMediaElement.IsSphericalViewButtonVisible && !(CustomMediaElement.VideoHasSphericalMetadata && !CustomMediaElement.IsVideoStream) ? double.NaN : 0;
                    sphericalModeButton.IsEnabled = CustomMediaElement.IsSphericalViewEnabled;
                    sphericalModeButton.IsChecked = CustomMediaElement.IsInSphericalViewMode;
                }

                if (multiSphericalModeButton != null)
                {
                    // Multi-view is only offered while single spherical view is active and the
                    // source is not a stream. This makes the button disappear as soon as spherical
                    // mode is left.
                    multiSphericalModeButton.Width = CustomMediaElement.IsMultiSphericalViewButtonVisible && CustomMediaElement.IsInSphericalViewMode && !(CustomMediaElement.IsVideoStream) ? double.NaN : 0;
                    multiSphericalModeButton.IsEnabled = CustomMediaElement.IsSphericalViewEnabled && CustomMediaElement.IsMultiSphericalViewEnabled;
                    multiSphericalModeButton.IsChecked = CustomMediaElement.IsInMultiSphericalViewMode;
                }

                // Mirrors the media element's flags into this control's own properties before
                // applying them to the buttons.
                IsPlaybackRateEnabled = CustomMediaElement.IsPlaybackRateEnabled;
                if (playbackRateForwardButton != null)
                {
                    playbackRateForwardButton.Width = CustomMediaElement.IsPlaybackRateForwardButtonVisible ? double.NaN : 0;
                    playbackRateForwardButton.IsEnabled = IsPlaybackRateEnabled;
                }

                IsScreenshotEnabled = CustomMediaElement.IsScreenshotEnabled;
                if (screenshotButton != null)
                {
                    screenshotButton.Width = CustomMediaElement.IsScreenshotButtonVisible && !CustomMediaElement.IsVideoStream ? double.NaN : 0;
                    screenshotButton.IsEnabled = IsScreenshotEnabled;
                }

                IsFastForwardButtonVisible = CustomMediaElement.IsFastForwardButtonVisible;
                IsFastForwardEnabled = CustomMediaElement.IsFastForwardEnabled;
                if (fastForwardButton != null)
                {
                    fastForwardButton.Width = IsFastForwardButtonVisible ? double.NaN : 0;
                    fastForwardButton.IsEnabled = IsFastForwardEnabled;
                }

                IsFastRewindButtonVisible = CustomMediaElement.IsFastRewindButtonVisible;
                IsFastRewindEnabled = CustomMediaElement.IsFastRewindEnabled;
                if (fastRewindButton != null)
                {
                    fastRewindButton.Width = IsFastRewindButtonVisible ? double.NaN : 0;
                    fastRewindButton.IsEnabled = IsFastRewindEnabled;
                }
                if (MultiSphericalSelectionGrid != null)
                {
                    // The quarter selection buttons are shown only while multi-view is active.
                    MultiSphericalSelectionGrid.Visibility = CustomMediaElement.IsInMultiSphericalViewMode ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            // Static flag on CustomMediaElement2, so it is shared by every instance. It is cleared
            // only after the pause canvas has actually started. If Camera360Pause is still null,
            // the flag survives to a later measure pass and is tried again.
            if (CustomMediaElement2.flagCanvasNeedToStart && this.Camera360Pause != null)
            {
                this.Camera360Pause.StartCanvas();
                CustomMediaElement2.flagCanvasNeedToStart = false;
            }
            // Without a custom media element every optional button is collapsed on each measure
            // pass. This overrides the NaN widths set in OnApplyTemplate, because MeasureOverride
            // runs after the template is applied.
            if (CustomMediaElement == null)
            {
                if (sphericalModeButton != null)
                {
                    sphericalModeButton.Width = 0;
                }
                if (multiSphericalModeButton != null)
                {
                    multiSphericalModeButton.Width = 0;
                }
                if (playbackRateForwardButton != null)
                {
                    playbackRateForwardButton.Width = 0;
                }
                if (screenshotButton != null)
                {
                    screenshotButton.Width = 0;
                }
                if (MultiSpherical_0_0_Quarter_Button != null)
                {
                    MultiSpherical_0_0_Quarter_Button.Width = 0;
                }
                if (MultiSpherical_0_1_Quarter_Button != null)
                {
                    MultiSpherical_0_1_Quarter_Button.Width = 0;
                }
                if (MultiSpherical_1_0_Quarter_Button != null)
                {
                    MultiSpherical_1_0_Quarter_Button.Width = 0;
                }
                if (MultiSpherical_1_1_Quarter_Button != null)
                {
                    MultiSpherical_1_1_Quarter_Button.Width = 0;
                }
                if (fullWindowNewButton != null)
                {
                    fullWindowNewButton.Width = 0;
                }
            }
        }

        /// <summary>
        /// When layout changes, update the custom buttons visibility
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Windows.Foundation.Size MeasureOverride(Windows.Foundation.Size availableSize)
        {
            // Runs on every layout pass. Visibility and enabled state are therefore re-derived
            // from the custom media element rather than kept in sync by events.
            this.UpdateCustomButtonsVisibility();
            return base.MeasureOverride(availableSize);
        }
        // Delegate for the screenshot button tapped event
        private EventRegistrationTokenTable<EventHandler<ScreenshotEventArgs>> screenshotButtonTappedTokens;

        public event EventHandler<ScreenshotEventArgs> ScreenshotButtonTapped
        {
            add
            {
                // Token-table based event so the add and remove pattern works across the Windows
                // Runtime boundary.
                EventRegistrationTokenTable<EventHandler<ScreenshotEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.screenshotButtonTappedTokens).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<EventHandler<ScreenshotEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.screenshotButtonTappedTokens).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// Event handler for the screenshot button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ScreenshotButton_Tap(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;

            // Reads the current subscribers. With none, no screenshot is taken.
            EventHandler<ScreenshotEventArgs> handler = EventRegistrationTokenTable<EventHandler<ScreenshotEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.screenshotButtonTappedTokens).InvocationList;

            // Validate there is an event handler
            if (handler != null)
            {
                // Invoke event handler for the screenshot, sending the screenshot stream
                handler(this, new ScreenshotEventArgs(await CustomMediaElement.GetScreenshotAsync()));
            }
        }

        /// <summary>
        /// Resets the playback rate
        /// </summary>
        public void ResetPlaybackRate()
        {
            // Goes back to 1x and shows the matching button state. The next tap will then move to
            // 1.5x.
            SetPlaybackRate(1);
            ChangePlaybackVisual();
        }

        /// <summary>
        /// Event Handler for when the playback rate button gets tapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangePlaybackRate_Tap(object sender, TappedRoutedEventArgs e)
        {
            // The next rate is chosen from the live PlaybackRate. A rate set elsewhere, such as
            // 0.5, restarts the cycle at 1. Example: 1 -> 1.5 -> 2 -> 1.
            double currentRate = _mediaElement.PlaybackRate;

            // Check what the current rate is. This cycles between 1.0, 1.5 and 2.0
            if (currentRate == 1)
            {
                currentRate = 1.5;
            }
            else if (currentRate == 1.5)
            {
                currentRate = 2;
            }
            else
            {
                currentRate = 1;
            }

            SetPlaybackRate(currentRate);

            ChangePlaybackVisual();

            e.Handled = true;
        }

        private void ChangePlaybackVisual()
        {
            if (playbackRateForwardButton == null)
            {
                return;
            }
            // Reads DefaultPlaybackRate rather than PlaybackRate. SetPlaybackRate writes both, so
            // after a tap they agree. Any rate other than 1 or 1.5 falls through to the 2x state.
            double currentRate = _mediaElement.DefaultPlaybackRate;
            string targetState = "Speed1_0xState";

            // Pick the visual state matching the current rate
            if (currentRate == 1)
            {
                targetState = "Speed1_0xState";
            }
            else if (currentRate == 1.5)
            {
                targetState = "Speed1_5xState";
            }
            else
            {
                targetState = "Speed2_0xState";
            }

            // Change visual state
            VisualStateManager.GoToState(playbackRateForwardButton, targetState, false);
        }
        /// <summary>
        /// Set rate to the MediaElement
        /// </summary>
        /// <param name="rate"></param>
        private void SetPlaybackRate(double rate)
        {
            // DefaultPlaybackRate is set first so the chosen rate persists when playback restarts.
            // PlaybackRate is then applied to the current playback immediately.
            _mediaElement.DefaultPlaybackRate = rate;
            _mediaElement.PlaybackRate = rate;
        }

        /// <summary>
        /// The toggle's IsChecked has already changed by the time Tapped fires, so it reflects the
        /// requested mode.
        /// </summary>
        private async void OnMultiSphericalModeBtnTapped(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;
            if (multiSphericalModeButton.IsChecked == true)
            {
                await CustomMediaElement.StartMultiSphericalViewAsync();
            }
            else
            {
                await CustomMediaElement.StopMultiSphericalViewAsync();
            }
        }

        private void OnMultiSphericalSelectionBtnTapped(object sender, TappedRoutedEventArgs e)
        {
            // Flips the multi-view toggle before delegating to the toggle handler. A selection
            // made while in multi-view therefore unchecks it, stops multi-view and shows the
            // chosen quarter.
            multiSphericalModeButton.IsChecked = !multiSphericalModeButton.IsChecked;
            Button btn = sender as Button;
            // Each quarter button maps to a fixed horizontal angle with no vertical tilt: 0_0 =
            // 180, 0_1 = 270, 1_0 = 0, 1_1 = 90 degrees. An unknown or non-button sender leaves
            // the camera unchanged but still toggles the mode.
            switch (btn?.Name)
            {
                case "MultiSpherical_0_0_Quarter_Button":
                    this.CustomMediaElement.CameraAngleX = 180;
                    this.CustomMediaElement.CameraAngleY = 0;
                    break;
                case "MultiSpherical_0_1_Quarter_Button":
                    this.CustomMediaElement.CameraAngleX = 270;
                    this.CustomMediaElement.CameraAngleY = 0;
                    break;
                case "MultiSpherical_1_0_Quarter_Button":
                    this.CustomMediaElement.CameraAngleX = 0;
                    this.CustomMediaElement.CameraAngleY = 0;
                    break;
                case "MultiSpherical_1_1_Quarter_Button":
                    this.CustomMediaElement.CameraAngleX = 90;
                    this.CustomMediaElement.CameraAngleY = 0;
                    break;
            }
            // Must come after the camera angles are set, so that stopping multi-view continues
            // from the selected angle.
            this.OnMultiSphericalModeBtnTapped(sender, e);
        }

        /// <summary>
        /// Turns on/off Spherical View
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnSphericalModeBtnTapped( object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;
            if (sphericalModeButton.IsChecked == true)
            {
                await CustomMediaElement.StartSphericalViewAsync();
            }
            else
            {
                await CustomMediaElement.StopSphericalViewAsync();
            }
            // Refreshes the toggle state and the dependent multi-view button after the await. This
            // matters because the media element may have refused or undone the mode change.
            UpdateCustomButtonsVisibility(); // If the spherical mode is turned off from the MediaElement, spherical button needs updating

        }

        /// <summary>
        /// Evert handler when the fullscreen button gets tapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFullWindowsBtnTapped(object sender, TappedRoutedEventArgs e)
        {
            BitmapIcon icon = new BitmapIcon();
            // Look if we are in full window mode or normal now
            if (ApplicationView.GetForCurrentView().IsFullScreenMode)
            {
                // Update UI and strings to goin to normal size
                ApplicationView.GetForCurrentView().ExitFullScreenMode();
                ToolTipService.SetToolTip(fullWindowNewButton, res.GetString("PC_GALLERY_CustomMediaElement_FullScreenTitle"));
            }
            else
            {
                // TryEnterFullScreenMode can fail. The tooltip changes only on success, and the
                // icon is updated by OnVisibleBoundsChanged.
                if (ApplicationView.GetForCurrentView().TryEnterFullScreenMode())
                {
                    // Update UI and strings to goin to full screen size
                    ToolTipService.SetToolTip(fullWindowNewButton, res.GetString("PC_GALLERY_CustomMediaElement_ExitFullScreenTitle"));
                }

            }
            // Change to normal state
            VisualStateManager.GoToState(fullWindowNewButton, "Normal", false);
            e.Handled = true;
        }

        /// <summary>
        /// Event handler when spherical mode changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnIsInSphericalViewModeChanged(object sender, BooleanEventArgs e)
        {
            await UpdateSphericalStatesAsync(); // Update spherical modes
        }

        /// <summary>
        /// Update spherical states
        /// </summary>
        /// <returns></returns>
        private async Task UpdateSphericalStatesAsync()
        {

            // The pause overlay and spherical visual states apply only to single spherical view.
            // Multi-view and flat playback both use the "Flat" state.
            if (CustomMediaElement.IsInSphericalViewMode && !CustomMediaElement.IsInMultiSphericalViewMode)
            {
                switch (_mediaElement.CurrentState)
                {
                    case MediaElementState.Closed:
                    case MediaElementState.Opening:
                    case MediaElementState.Buffering:
                    case MediaElementState.Playing:
                        // While the video is moving, the paused snapshot is cleared and its canvas
                        // paused, so a stale frame is never drawn over the live view.
                        if (Camera360Pause != null)
                        {
                            Camera360Pause.ClearBitmap();
                            Camera360Pause.PauseCanvas();
                        }
                        VisualStateManager.GoToState(this, "SphericalPlaying", false);
                        break;
                    case MediaElementState.Paused:
                    case MediaElementState.Stopped:
                        // When paused or stopped, the last decoded frame is handed to the pause
                        // canvas. This lets the view keep rotating without playback.
                        if (Camera360Pause != null)
                        {
                            Camera360Pause.StartCanvas();
                            Camera360Pause.SetBitmap(CustomMediaElement.GetLastBitmapFromPlayingVideo());
                        }
                        VisualStateManager.GoToState(this, "SphericalPaused", false);

                        // Force a refresh of texture and camera while the position is before the end
                        if (this._mediaElement.Position < this._mediaElement.NaturalDuration.TimeSpan)
                        {
                            await this.CustomMediaElement.ForceCleanTextureAndCameraPositionAsync();
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                VisualStateManager.GoToState(this, "Flat", false);
            }
        }

        private void OnCameraUpdated(object sender, CameraUpdateEventArgs e)
        {
            // Invoke event handler
            EventRegistrationTokenTable<EventHandler<CameraUpdateEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.cameraUpdatedTokens).InvocationList?.Invoke(sender, e);
            // Keeps the pause overlay's angle in step with the live camera. Resuming the pause
            // view then starts from where the user was looking.
            if (Camera360Pause != null)
            {
                Camera360Pause.PausedAngleX = (float)e.Value.X;
                Camera360Pause.PausedAngleY = (float)e.Value.Y;
            }
        }


        // Event handler for camera updated
        private EventRegistrationTokenTable<EventHandler<CameraUpdateEventArgs>> cameraUpdatedTokens;
        public event EventHandler<CameraUpdateEventArgs> CameraUpdated
        {
            add
            {
                // Same token-table pattern as ScreenshotButtonTapped.
                EventRegistrationTokenTable<EventHandler<CameraUpdateEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.cameraUpdatedTokens).AddEventHandler(value);
            }
            remove
            {
                EventRegistrationTokenTable<EventHandler<CameraUpdateEventArgs>>.GetOrCreateEventRegistrationTokenTable(ref this.cameraUpdatedTokens).RemoveEventHandler(value);
            }
        }

        /// <summary>
        /// Gets the template child and if it is of the specified type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        private T GetTemplateChild<T>(string name) where T : class
        {
            var child = GetTemplateChild(name);

            // Check if the element is of the correct type
            if (child == null || !(child is T))
            {
                // Return null
                return default(T);
            }
            else
            {
                // Return the child
                return (T)child;
            }
        }
    }
}
