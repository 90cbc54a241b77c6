using System;
using CyleVel.Controls;
using Windows.ApplicationModel.Resources;
using Windows.Foundation.Collections;
using Windows.Media;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;

namespace CyleVel
{
    /// <summary>
    /// Class interface of ThumbnailPreviewControl; no member calls go through it.
    /// </summary>
    internal interface IThumbnailPreviewClass
    {
    }

    /// <summary>
    /// Class interface of CustomMediaTransportControls2; no member calls go through it.
    /// </summary>
    internal interface ICustomMediaTransportControlsClass
    {
    }

    public sealed partial class CustomMediaElement2
    {
        /// <summary>
        /// The system media transport controls of the current view, taken in the constructor.
        /// </summary>
        public SystemMediaTransportControls SystemControls { get; private set; }

        /// <summary>
        /// Makes the property set that the 360° effects share with this control, and hooks the
        /// handlers that keep it and the system controls up to date.
        /// </summary>
        private void SetupSphericalControls()
        {
            _effectConfiguration = new PropertySet();
            customTC.CameraUpdated += OnCameraUpdated;
            customTC.SizeChanged += OnSizeChanged;
            customME.SeekCompleted += OnSeekCompleted;
            customME.MediaEnded += OnMediaEnded;
            customME.CurrentStateChanged += OnCurrentStateChanged;
        }
    }

    public sealed partial class ThumbnailPreviewControl
    {
        /// <summary>
        /// Stops following the pointer over the slider: the handlers that BindThumbnailPreview added on
        /// entry, move and exit come off, so the next bind adds them again.
        /// </summary>
        private void UnbindEvents()
        {
            _sliderControl.PointerEntered -= sliderControl_PointerEntered;
            _sliderControl.PointerMoved -= sliderControl_PointerMoved;
            _sliderControl.PointerExited -= sliderControl_PointerExited;
            IsAlreadyBound = false;
        }
    }

    internal sealed partial class CustomMediaTransportControls2
    {
        public CustomMediaTransportControls2()
        {
            this.DefaultStyleKey = typeof(CustomMediaTransportControls2);
            res = ResourceLoader.GetForCurrentView("CyleVel/Resources");
            // Fades the control panel out three seconds after the last pointer move.
            Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            // The full-window button follows the window's bounds only while the controls are on a page.
            Loaded += (sender, e) =>
            {
                ApplicationView.GetForCurrentView().VisibleBoundsChanged -= OnVisibleBoundsChanged;
                ApplicationView.GetForCurrentView().VisibleBoundsChanged += OnVisibleBoundsChanged;
            };
            Unloaded += (sender, e) => ApplicationView.GetForCurrentView().VisibleBoundsChanged -= OnVisibleBoundsChanged;
        }

        public Camera360TrackingControl Camera360Tracking { get; private set; }

        public Camera360PauseControl Camera360Pause { get; private set; }
    }
}
