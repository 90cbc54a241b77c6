using Windows.Foundation;

namespace CyleVel.Controls
{
    /// <summary>
    /// Class interface of Camera360TrackingControl; no member calls go through it.
    /// </summary>
    internal interface ICamera360TrackingClass
    {
    }

    /// <summary>
    /// Class interface of Camera360PauseControl; no member calls go through it.
    /// </summary>
    internal interface ICamera360PauseClass
    {
    }

    public sealed partial class Camera360TrackingControl
    {
        // The camera angle in degrees (X across, Y up and down) and the pointer's last position.
        private Point angle;
        private Point previousPressedPoint;

        public Camera360TrackingControl()
        {
            this.DefaultStyleKey = typeof(Camera360TrackingControl);
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Whether autoplay is offered; ResetState sets it.
        /// </summary>
        public bool CanAutoplay { get; set; }
    }

    public sealed partial class Camera360PauseControl
    {
        public Camera360PauseControl()
        {
            this.DefaultStyleKey = typeof(Camera360PauseControl);
            SizeChanged += OnSizeChangedFired;
        }

        // The angles in degrees that the paused view turns toward.
        public float PausedAngleX { get; set; }
        public float PausedAngleY { get; set; }

        public bool IsAutoplayEnabled { get; set; }
    }

    public sealed partial class CameraUpdateEventArgs
    {
        public Point Value { get; }
        public CameraOperation CameraOperation { get; }
    }

    public sealed partial class AutoplayUpdateEventArgs
    {
        public bool IsEnabled { get; }
    }
}
