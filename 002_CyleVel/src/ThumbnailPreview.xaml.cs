/*
 * Shows a hover preview for a seek slider. When the pointer enters the slider, the preview player
 * loads the main player's stream. As the pointer moves, the preview seeks to the matching share of
 * the media duration, shows that time, and slides horizontally to stay under the pointer. Call
 * SetSliderControl before enabling the preview, and call Initialize before any pointer event,
 * because the handlers read _customME and _stream. The handlers do nothing while the main player
 * is in spherical view mode.
 */
using System;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace CyleVel
{
    public sealed partial class ThumbnailPreviewControl : UserControl, IThumbnailPreviewClass
    {
        private CustomMediaElement2 _customME;
        private Slider _sliderControl;
        private IRandomAccessStream _stream;

        private bool _isThumbnailPreviewEnabled;
        /// <summary>
        /// Set once the three pointer handlers are subscribed, so repeated enabling does not
        /// subscribe them a second time.
        /// </summary>
        private bool IsAlreadyBound;

        public ThumbnailPreviewControl()
        {
            this.InitializeComponent();
        }

        public void SetSliderControl(Slider sliderControl)
        {
            _sliderControl = sliderControl;
        }

        /// <summary>
        /// The fields are assigned before the null check, so a null stream still replaces any
        /// earlier values before the exception is thrown.
        /// </summary>
        public void Initialize(CustomMediaElement2 parent, IRandomAccessStream stream)
        {
            _customME = parent;
            _stream = stream;

            if (_stream == null)
            {
                throw new ArgumentNullException("stream");
            }
        }


        #region Thumbnail API
        public bool IsThumbnailPreviewEnabled
        {
            get

            {
                return _isThumbnailPreviewEnabled;
            }
            set

            {
                BindThumbnailPreview(value);
            }
        }

        /// <summary>
        /// The flag is stored even when no slider is set yet. In that case nothing is subscribed,
        /// and a later SetSliderControl call does not subscribe either.
        /// </summary>
        private void BindThumbnailPreview(bool isThumbnailPreviewEnabled)
        {
            _isThumbnailPreviewEnabled = isThumbnailPreviewEnabled;

            if (_sliderControl != null)
            {
                if (isThumbnailPreviewEnabled)
                {
                    // Guards against subscribing enter, move and exit twice when the setter is called
                    // repeatedly with true.
                    if (!IsAlreadyBound)
                    {
                        _sliderControl.PointerEntered += sliderControl_PointerEntered;
                        _sliderControl.PointerMoved += sliderControl_PointerMoved;
                        _sliderControl.PointerExited += sliderControl_PointerExited;
                        IsAlreadyBound = true;
                    }
                }
                else
                {
                    UnbindEvents();
                }
            }
        }

        internal void ForceUnbind()
        {
            UnbindEvents();
        }

        private void sliderControl_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            // Each handler marks the event handled so it stops routing further up the tree.
            e.Handled = true;

            if (!_customME.IsInSphericalViewMode)
            {
                thubmnailPreviewFadeOut.Begin();
                // Clearing the source on exit means each new hover reloads the stream in the enter
                // handler.
                thumbnailME.Source = null;
            }
        }

        private void sliderControl_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            e.Handled = true;

            if (!_customME.IsInSphericalViewMode)
            {
                UpdatePreviewControl(false, e);
            }
        }

        private void sliderControl_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            e.Handled = true;

            if (!_customME.IsInSphericalViewMode)
            {
                // Loads the source before positioning, so the seek made in UpdatePreviewControl
                // applies to this stream.
                thumbnailME.SetSource(_stream, _customME.currentStorageFile.FileType);
                UpdatePreviewControl(true, e);
                this.Visibility = Visibility.Visible;
                thubmnailPreviewFadeIn.Begin();
            }
        }

        private void UpdatePreviewControl(bool isEnteredEvent, PointerRoutedEventArgs e)
        {
            // Both points are in window coordinates, so delta is the pointer's offset from the
            // slider's left edge.
            Point p = e.GetCurrentPoint(null).Position;
            GeneralTransform buttonTransform = _sliderControl.TransformToVisual(Window.Current.Content);
            Point pt = buttonTransform.TransformPoint(new Point(0, 0));
            double delta = p.X - pt.X;
            // Turns the offset into a whole percent from 0 to 99. For example, with a 400-pixel
            // slider and a delta of 150, this is floor(37.5), which gives 37. A pointer to the
            // left gives 0, and one past the right end gives 99.
            double value = Clamp(Math.Floor(delta * 100 / _sliderControl.ActualWidth), 0, 99);
            TimeSpan timeSpan = _customME.MediaElement.NaturalDuration.TimeSpan;
            // For a 200-second duration and a value of 37, this gives 74 seconds.
            timeSpan = Clamp(TimeSpan.FromTicks((long)((value * timeSpan.Ticks) / 100)), TimeSpan.Zero, _customME.MediaElement.NaturalDuration.TimeSpan);

            // Centres the preview on the pointer, then pins it inside the window's left and right
            // edges.
            double newLeft = p.X - this.Width / 2;
            if (newLeft < 0)
            {
                newLeft = 0;
            }

            if (newLeft + this.Width > Window.Current.Bounds.Width)
            {
                newLeft = Window.Current.Bounds.Width - this.Width;
            }

            this.Margin = new Thickness(newLeft, 0, 0, 0);
            // The hh format shows only the hours component, so whole days are not displayed.
            time.Text = timeSpan.ToString(@"hh\:mm\:ss");
            thumbnailME.Position = timeSpan;
        }

        private static T Clamp<T>(T value, T min, T max) where T : System.IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            else if (value.CompareTo(max) > 0)
                return max;
            else
                return value;
        }
        #endregion
    }
}
