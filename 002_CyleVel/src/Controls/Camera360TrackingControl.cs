/*
 * Turns pointer drags, a four-way direction pad and an autoplay toggle into camera angles, raised
 * through CameraUpdated, and autoplay changes, raised through AutoplayUpdated. Behaviour splits on
 * CanAutoplay. When it is true, events carry relative changes tagged with the operation: a drag
 * delta, or ±30 degrees per button press. When it is false, the control keeps an absolute angle,
 * adds changes into it, clamps the vertical angle to ±90 and reports it as DEFAULT. Pressing the
 * pointer or a direction button turns autoplay off first. OnApplyTemplate must run before the pad
 * and the toggle respond.
 */
using System;
using Windows.Foundation;
using Windows.System;
using Windows.UI.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;

namespace CyleVel.Controls
{
    public sealed partial class Camera360TrackingControl : Control, ICamera360TrackingClass
    {
        /// <summary>
        /// Degrees turned by a drag across the control's full width; with a width of 900 this gives
        /// 0.15 degrees per pixel.
        /// </summary>
        internal static readonly DependencyProperty TrackingXSensitiveProperty = DependencyProperty.Register(
            "TrackingXSensitive",
            typeof(double),
            typeof(Camera360TrackingControl),
            new PropertyMetadata(135d));

        /// <summary>
        /// Degrees turned by a drag across the control's full height.
        /// </summary>
        internal static readonly DependencyProperty TrackingYSensitiveProperty = DependencyProperty.Register(
            "TrackingYSensitive",
            typeof(double),
            typeof(Camera360TrackingControl),
            new PropertyMetadata(110d));

        /// <summary>
        /// Degrees per pixel, zero until UpdateWindowSizeMetrics runs, so drags before then change
        /// nothing.
        /// </summary>
        private double ratioX;
        private double ratioY;
        private bool isPointerTracking;
        private ToggleButton autoPlayBtn;
        private DirectionPadControl cameraBtn;
        /// <summary>
        /// Degrees moved by one direction-pad press.
        /// </summary>
        private const int ANGLE_CHANGE = 30;

        public double TrackingXSensitive { get { return (double)GetValue(TrackingXSensitiveProperty); } set { SetValue(TrackingXSensitiveProperty, value); } }
        public double TrackingYSensitive { get { return (double)GetValue(TrackingYSensitiveProperty); } set { SetValue(TrackingYSensitiveProperty, value); } }

        /// <summary>
        /// The horizontal angle is not wrapped, so repeated turns keep increasing it.
        /// </summary>
        public double CameraAngleX
        {
            get
            {
                return angle.X;
            }
            set
            {
                angle.X = value;
                OnCameraUpdated(angle, CameraOperation.DEFAULT);
            }
        }
        public double CameraAngleY
        {
            get
            {
                return angle.Y;
            }
            set
            {
                // Clamped so the view never passes straight up or down; for example, 80 + 30
                // becomes 90.
                angle.Y = Math.Min(90, Math.Max(-90, value));
                OnCameraUpdated(angle, CameraOperation.DEFAULT);
            }
        }

        private bool _isAutoplayEnabled;
        /// <summary>
        /// Each set raises AutoplayUpdated, even with an unchanged value, and syncs the toggle;
        /// setting IsChecked in code does not raise Click, so there is no loop.
        /// </summary>
        public bool IsAutoplayEnabled
        {
            get { return _isAutoplayEnabled; }
            set 
            { 
                _isAutoplayEnabled = value;

                OnAutoplayUpdated(value);

                if(autoPlayBtn != null)
                {
                    autoPlayBtn.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Zeroes the angle without raising CameraUpdated, and shows the toggle only when autoplay
        /// is allowed.
        /// </summary>
        public void ResetState(bool isAutoplayEnabled)
        {
            angle = new Point();
            IsAutoplayEnabled = isAutoplayEnabled;
            CanAutoplay = isAutoplayEnabled;
            if(autoPlayBtn != null)
            {
                autoPlayBtn.Visibility = CanAutoplay ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateWindowSizeMetrics();
        }

        /// <summary>
        /// With CanAutoplay, sends a relative step tagged with its direction and leaves the stored
        /// angle untouched; otherwise goes through the property, so the clamp and DEFAULT event
        /// apply.
        /// </summary>
        private void OnDown(object sender, RoutedEventArgs e)
        {
            IsAutoplayEnabled = false;

            if (CanAutoplay)
            {
                OnCameraUpdated(new Point(0, -ANGLE_CHANGE), CameraOperation.DOWN);
            }
            else
            {
                // For example, -80 - 30 is clamped to -90.
                CameraAngleY -= ANGLE_CHANGE;
            }
        }

        private void OnUp(object sender, RoutedEventArgs e)
        {
            IsAutoplayEnabled = false;

            if(CanAutoplay)
            {
                OnCameraUpdated(new Point(0, ANGLE_CHANGE), CameraOperation.UP);
            }
            else
            {
                CameraAngleY += ANGLE_CHANGE;
            }
        }

        /// <summary>
        /// Right sends a negative X step and Left a positive one, matching the drag direction.
        /// </summary>
        private void OnRight(object sender, RoutedEventArgs e)
        {
            IsAutoplayEnabled = false;

            if (CanAutoplay)
            {
                OnCameraUpdated(new Point(-ANGLE_CHANGE, 0), CameraOperation.RIGHT);
            }
            else
            {
                CameraAngleX -= ANGLE_CHANGE;
            }
        }

        private void OnLeft(object sender, RoutedEventArgs e)
        {
            IsAutoplayEnabled = false;

            if (CanAutoplay)
            {
                OnCameraUpdated(new Point(ANGLE_CHANGE, 0), CameraOperation.LEFT);
            }
            else
            {
                CameraAngleX += ANGLE_CHANGE;
            }
        }

        private void OnAutoplayButtonClick(object sender, RoutedEventArgs e)
        {
            var toggleButton = (ToggleButton)sender;
            IsAutoplayEnabled = toggleButton.IsChecked.Value;
        }

        /// <summary>
        /// Any press stops autoplay, but only the left button starts a drag; capture keeps move
        /// events coming after the pointer leaves the control.
        /// </summary>
        protected override void OnPointerPressed(PointerRoutedEventArgs e)
        {
            var currentPoint = e.GetCurrentPoint(this);
            IsAutoplayEnabled = false;
            if(currentPoint.Properties.IsLeftButtonPressed)
            {
                this.CapturePointer(e.Pointer);
                previousPressedPoint = currentPoint.Position;
                isPointerTracking = true;
            }

            base.OnPointerPressed(e);
        }

        protected override void OnPointerMoved(PointerRoutedEventArgs e)
        {
            var currentPoint = e.GetCurrentPoint(this);
            if (isPointerTracking)
            {
                if (CanAutoplay)
                {
                    // The angle is overwritten with this move's change alone: 10 px right at 0.15
                    // degrees per pixel sends X = 1.5.
                    angle.X = ratioX * (currentPoint.Position.X - previousPressedPoint.X);
                    angle.Y = ratioY * (currentPoint.Position.Y - previousPressedPoint.Y);

                    OnCameraUpdated(angle, CameraOperation.POINTER);
                }
                else
                {
                    // Here changes add up into the absolute angle, with the vertical angle clamped
                    // to ±90.
                    angle.X += ratioX * (currentPoint.Position.X - previousPressedPoint.X);
                    angle.Y = Math.Min(90, Math.Max(-90, angle.Y + ratioY * (currentPoint.Position.Y - previousPressedPoint.Y)));

                    OnCameraUpdated(angle, CameraOperation.DEFAULT);
                }

                // Moving the anchor makes the next change measure from the last move, not from the
                // press.
                previousPressedPoint = currentPoint.Position;
            }
            

            base.OnPointerMoved(e);
        }

        /// <summary>
        /// Ends a drag for any released pointer, even one that never started tracking.
        /// </summary>
        protected override void OnPointerReleased(PointerRoutedEventArgs e)
        {
            this.ReleasePointerCapture(e.Pointer);
            isPointerTracking = false;
            base.OnPointerReleased(e);
        }

        protected override void OnApplyTemplate()
        {
            cameraBtn = GetTemplateChild<DirectionPadControl>("Camera360Button");
            if (cameraBtn != null)
            {
                cameraBtn.Left += OnLeft;
                cameraBtn.Right += OnRight;
                cameraBtn.Up += OnUp;
                cameraBtn.Down += OnDown;
            }
            autoPlayBtn = GetTemplateChild<ToggleButton>("Camera360AutoplayButton");
            if(autoPlayBtn != null)
            {
                autoPlayBtn.Click += OnAutoplayButtonClick;
            }
        }

        public event System.EventHandler<CameraUpdateEventArgs> CameraUpdated;

        private void OnCameraUpdated(Point angle, CameraOperation operation)
        {
            // Point is a struct, so each listener gets a snapshot that later drags do not alter.
            CameraUpdated?.Invoke(this, new CameraUpdateEventArgs(angle, operation));
        }

        public event System.EventHandler<AutoplayUpdateEventArgs> AutoplayUpdated;

        void OnAutoplayUpdated(bool isEnabled)
        {
            AutoplayUpdated?.Invoke(this, new AutoplayUpdateEventArgs(isEnabled));
        }

        private void UpdateWindowSizeMetrics()
        {
            // Recomputed on every size change, so a drag across the whole control always turns the
            // same number of degrees.
            ratioX = TrackingXSensitive / this.ActualWidth;
            ratioY = TrackingYSensitive / this.ActualHeight;
        }

        private T GetTemplateChild<T>(string name) where T : class
        {
            var child = this.GetTemplateChild(name);
            if (child == default(T) || (child != null && !(child is T)))
            {
                return default(T);
            }
            return (T)child;
        }

        /// <summary>
        /// Only the direction pad is hidden; dragging and the autoplay toggle keep working.
        /// </summary>
        public void HideFourDirectionsButton()
        {
            if (cameraBtn != null)
            {
                cameraBtn.Visibility = Visibility.Collapsed;
            }
        }
    }
}
