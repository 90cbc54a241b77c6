// Stand-in for the UWP XAML framework (Windows.UI.Xaml and below) and the view types beside it
// (Windows.UI.Core, Windows.UI.Input, Windows.UI.ViewManagement), which exist only on Windows. Plain:
// a dependency object keeps its values and calls its change callbacks; controls are their properties
// and events; no template is applied, so GetTemplateChild finds nothing; nothing is drawn or shown, and
// nothing is laid out but what the host arranges. A media element keeps its source, position, rates and
// state; nothing is decoded or played. The members marked as stand-in members let the host do what the
// framework would: arrange an element, raise pointer, drop and media events.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Media.Casting;
using Windows.Media.Core;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Input;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Core
{
    public enum CoreDispatcherPriority
    {
        Normal = 0,
    }

    public delegate void DispatchedHandler();

    /// <summary>
    /// The dispatcher of the thread that made the object. A handler runs at once; one given while
    /// another runs on this dispatcher runs right after it, as a real dispatcher queues it.
    /// </summary>
    public sealed class CoreDispatcher
    {
        [ThreadStatic]
        private static CoreDispatcher current;
        private readonly Queue<Action> queue = new Queue<Action>();
        private bool running;

        internal static CoreDispatcher Current => current ??= new CoreDispatcher();

        /// <summary>
        /// The priority is ignored, and handlers run on the calling thread in the order given. A
        /// real dispatcher runs them later on its own thread; here the handler has already run when
        /// RunAsync returns, unless another handler was running.
        /// </summary>
        public IAsyncAction RunAsync(CoreDispatcherPriority priority, DispatchedHandler agileCallback)
        {
            TaskCompletionSource done = new TaskCompletionSource();
            queue.Enqueue(() =>
            {
                agileCallback();
                done.SetResult();
            });
            if (!running)
            {
                running = true;
                try
                {
                    while (queue.Count > 0)
                    {
                        queue.Dequeue()();
                    }
                }
                finally
                {
                    running = false;
                }
            }
            return done.Task.AsAsyncAction();
        }
    }
}

namespace Windows.UI.Input
{
    public sealed class PointerPoint
    {
        internal PointerPoint(Point position, PointerPointProperties properties)
        {
            Position = position;
            Properties = properties;
        }

        public Point Position { get; }
        public PointerPointProperties Properties { get; }
    }

    public sealed class PointerPointProperties
    {
        internal PointerPointProperties(bool isLeftButtonPressed)
        {
            IsLeftButtonPressed = isLeftButtonPressed;
        }

        public bool IsLeftButtonPressed { get; }
    }
}

namespace Windows.UI.ViewManagement
{
    /// <summary>
    /// The window of the current view (one per thread here). Full screen is a flag; nothing is shown.
    /// </summary>
    public sealed class ApplicationView
    {
        [ThreadStatic]
        private static ApplicationView current;

        public bool IsFullScreenMode { get; private set; }

        public event TypedEventHandler<ApplicationView, object> VisibleBoundsChanged;

        public static ApplicationView GetForCurrentView()
        {
            return current ??= new ApplicationView();
        }

        /// <summary>
        /// This always succeeds and raises VisibleBoundsChanged even when the view is already in
        /// full screen, while the real view may refuse and return false.
        /// </summary>
        public bool TryEnterFullScreenMode()
        {
            IsFullScreenMode = true;
            VisibleBoundsChanged?.Invoke(this, null);
            return IsFullScreenMode;
        }

        public void ExitFullScreenMode()
        {
            IsFullScreenMode = false;
            VisibleBoundsChanged?.Invoke(this, null);
        }
    }
}

namespace Windows.UI.Xaml
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void DependencyPropertyChangedCallback(DependencyObject sender, DependencyProperty dp);

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public delegate void ExceptionRoutedEventHandler(object sender, ExceptionRoutedEventArgs e);

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public enum Visibility
    {
        Visible,
        Collapsed,
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; }
    }

    public sealed class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; }
        public PropertyChangedCallback PropertyChangedCallback { get; }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(PropertyMetadata metadata)
        {
            Metadata = metadata;
        }

        internal PropertyMetadata Metadata { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            // The name and the types are ignored, so the property is no more than its metadata.
            return new DependencyProperty(typeMetadata);
        }
    }

    public sealed class DependencyPropertyChangedEventArgs
    {
        /// <summary>
        /// Only the new value is carried; the real arguments also give OldValue and Property.
        /// </summary>
        internal DependencyPropertyChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }

    /// <summary>
    /// Keeps its property values; a change of value calls the property's PropertyChangedCallback, then
    /// the callbacks registered for it.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        private readonly List<KeyValuePair<DependencyProperty, DependencyPropertyChangedCallback>> callbacks = new List<KeyValuePair<DependencyProperty, DependencyPropertyChangedCallback>>();

        public CoreDispatcher Dispatcher { get; } = CoreDispatcher.Current;

        public object GetValue(DependencyProperty dp)
        {
            return values.TryGetValue(dp, out object value) ? value : dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            values[dp] = value;
            OnValueChanged(dp, oldValue);
        }

        public void ClearValue(DependencyProperty dp)
        {
            object oldValue = GetValue(dp);
            values.Remove(dp);
            OnValueChanged(dp, oldValue);
        }

        public long RegisterPropertyChangedCallback(DependencyProperty dp, DependencyPropertyChangedCallback callback)
        {
            callbacks.Add(new KeyValuePair<DependencyProperty, DependencyPropertyChangedCallback>(dp, callback));
            // The token is the count of callbacks registered on this object so far, and no member
            // here unregisters a callback.
            return callbacks.Count;
        }

        private void OnValueChanged(DependencyProperty dp, object oldValue)
        {
            object newValue = GetValue(dp);
            if (Equals(oldValue, newValue))
            {
                return;
            }
            dp.Metadata.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(newValue));
            foreach (KeyValuePair<DependencyProperty, DependencyPropertyChangedCallback> callback in callbacks.ToArray())
            {
                if (callback.Key == dp)
                {
                    callback.Value(this, dp);
                }
            }
        }
    }

    public class RoutedEventArgs
    {
    }

    public sealed class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        // Stand-in: made by the host that raises a media failure.
        public ExceptionRoutedEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }

    public sealed class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs()
        {
        }
    }

    public sealed class DragUIOverride
    {
        public string Caption { get; set; }
        public bool IsCaptionVisible { get; set; }
        public bool IsContentVisible { get; set; }
        public bool IsGlyphVisible { get; set; }
    }

    public sealed class DragEventArgs : RoutedEventArgs
    {
        // Stand-in: made by the host that drops a data package on an element.
        public DragEventArgs(DataPackageView dataView)
        {
            DataView = dataView;
        }

        public DataPackageView DataView { get; }
        public DataPackageOperation AcceptedOperation { get; set; }
        public DragUIOverride DragUIOverride { get; } = new DragUIOverride();
    }

    public class UIElement : DependencyObject
    {
        // Where the host arranged the element, in window coordinates; nothing else lays it out.
        internal Rect LayoutRect { get; private set; }

        /// <summary>
        /// Visibility and AllowDrop are plain properties here rather than dependency properties, so
        /// setting them calls no change callback.
        /// </summary>
        public Visibility Visibility { get; set; }
        public bool AllowDrop { get; set; }

        public event TappedEventHandler Tapped;
        public event PointerEventHandler PointerPressed;
        public event PointerEventHandler PointerMoved;
        public event PointerEventHandler PointerEntered;
        public event PointerEventHandler PointerExited;
        public event ManipulationStartedEventHandler ManipulationStarted;
        public event ManipulationCompletedEventHandler ManipulationCompleted;
        public event DragEventHandler DragOver;
        public event DragEventHandler Drop;

        /// <summary>
        /// This does nothing and returns nothing, while the real method captures the pointer and
        /// returns whether it succeeded.
        /// </summary>
        public void CapturePointer(Pointer value)
        {
        }

        public void ReleasePointerCapture(Pointer value)
        {
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Rect origin = visual == null ? new Rect() : visual.LayoutRect;
            // The transform is only a translation between layout origins. An element arranged at
            // (100, 50), mapped to one at (20, 10), moves the point (5, 5) to (85, 45).
            return new GeneralTransform(LayoutRect.X - origin.X, LayoutRect.Y - origin.Y);
        }

        // Stand-in member: the host lays the element out at finalRect.
        public void Arrange(Rect finalRect)
        {
            Rect previous = LayoutRect;
            LayoutRect = finalRect;
            // SizeChanged is raised at once, and only when the size changes: Arrange at (0, 0,
            // 100, 50) and then at (10, 10, 100, 50) raises it once. The real framework raises it
            // after the layout pass.
            if (previous.Width != finalRect.Width || previous.Height != finalRect.Height)
            {
                OnSizeChanged();
            }
        }

        // Stand-in members: the host raises the input the framework would deliver to the element.
        public void RaisePointerPressed(PointerRoutedEventArgs e)
        {
            PointerPressed?.Invoke(this, e);
            OnPointerPressed(e);
        }

        public void RaisePointerMoved(PointerRoutedEventArgs e)
        {
            PointerMoved?.Invoke(this, e);
            OnPointerMoved(e);
        }

        public void RaisePointerEntered(PointerRoutedEventArgs e)
        {
            PointerEntered?.Invoke(this, e);
        }

        public void RaiseDrop(DragEventArgs e)
        {
            if (AllowDrop)
            {
                Drop?.Invoke(this, e);
            }
        }

        protected virtual void OnPointerPressed(PointerRoutedEventArgs e)
        {
        }

        protected virtual void OnPointerMoved(PointerRoutedEventArgs e)
        {
        }

        protected virtual void OnPointerReleased(PointerRoutedEventArgs e)
        {
        }

        internal virtual void OnSizeChanged()
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        private Size measuredSize;

        public string Name { get; set; }
        public object DataContext { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public double ActualWidth => LayoutRect.Width;
        public double ActualHeight => LayoutRect.Height;

        public event SizeChangedEventHandler SizeChanged;
        /// <summary>
        /// Loaded and Unloaded are never raised here, because nothing enters a visual tree.
        /// </summary>
        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        // Stand-in member: the host measures the element; InvalidateMeasure measures it again at once.
        public void Measure(Size availableSize)
        {
            // The available size goes to MeasureOverride unchanged, without the margin, Width or
            // Height applied, and the size it returns is discarded.
            measuredSize = availableSize;
            MeasureOverride(availableSize);
        }

        public void InvalidateMeasure()
        {
            Measure(measuredSize);
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            return new Size();
        }

        internal override void OnSizeChanged()
        {
            SizeChanged?.Invoke(this, new SizeChangedEventArgs());
        }
    }

    public class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }

        // Nothing runs by the clock here, so Tick is never raised.
        public event EventHandler<object> Tick;

        public void Start()
        {
            IsEnabled = true;
        }

        public void Stop()
        {
            IsEnabled = false;
        }
    }

    public static class VisualStateManager
    {
        public static void GoToState(Control control, string stateName, bool useTransitions)
        {
            // The state name is recorded and nothing is returned, while the real method returns
            // whether the state was found in the control's template.
            control.VisualStates.Add(stateName);
        }
    }

    public sealed class Window
    {
        /// <summary>
        /// One window is shared by every thread here; the real Current belongs to the calling
        /// thread's view and is null on a thread that has none.
        /// </summary>
        public static Window Current { get; } = new Window();

        public UIElement Content { get; set; }

        // Stand-in: nothing sizes a window here, so the host sets its bounds.
        public Rect Bounds { get; set; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    public class Control : FrameworkElement
    {
        protected object DefaultStyleKey { get; set; }
        public bool IsEnabled { get; set; } = true;

        // Stand-in member: the visual states gone to, in order.
        public IList<string> VisualStates { get; } = new List<string>();

        protected virtual void OnApplyTemplate()
        {
        }

        // No template is applied here, so no part is found. An object, as the callers cast it to their
        // own part type.
        protected object GetTemplateChild(string childName)
        {
            return null;
        }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public sealed class Grid : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
    }

    public sealed class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public sealed class Slider : Control
    {
    }

    public class IconElement : FrameworkElement
    {
    }

    public sealed class BitmapIcon : IconElement
    {
        public Uri UriSource { get; set; }
    }

    public class Button : Primitives.ButtonBase
    {
    }

    public sealed class AppBarButton : Button
    {
        public IconElement Icon { get; set; }
    }

    public sealed class AppBarToggleButton : Primitives.ToggleButton
    {
    }

    public static class ToolTipService
    {
        private static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register("ToolTip", typeof(object), typeof(ToolTipService), new PropertyMetadata(null));

        public static void SetToolTip(DependencyObject element, object value)
        {
            element.SetValue(ToolTipProperty, value);
        }
    }

    public class MediaTransportControls : Control
    {
        public bool IsPlaybackRateEnabled { get; set; }
        public bool IsFastForwardButtonVisible { get; set; }
        public bool IsFastForwardEnabled { get; set; }
        public bool IsFastRewindButtonVisible { get; set; }
        public bool IsFastRewindEnabled { get; set; }
    }

    /// <summary>
    /// Keeps its source, position, rates and state. Play, Pause and Stop set the state and raise
    /// CurrentStateChanged when it changes; a new source starts at 0, and through the dispatcher goes
    /// to Opening and raises MediaOpened.
    /// </summary>
    public sealed class MediaElement : FrameworkElement
    {
        public static DependencyProperty PositionProperty { get; } = DependencyProperty.Register("Position", typeof(TimeSpan), typeof(MediaElement), new PropertyMetadata(TimeSpan.Zero));
        public static DependencyProperty StretchProperty { get; } = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(MediaElement), new PropertyMetadata(Stretch.Uniform));

        private Uri source;

        public TimeSpan Position
        {
            get { return (TimeSpan)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public Uri Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
                if (value != null)
                {
                    Open();
                }
            }
        }

        public bool AutoPlay { get; set; } = true;
        public bool AreTransportControlsEnabled { get; set; }
        public double PlaybackRate { get; set; } = 1;
        public double DefaultPlaybackRate { get; set; } = 1;
        public MediaTransportControls TransportControls { get; set; }
        public MediaElementState CurrentState { get; private set; } = MediaElementState.Closed;

        // Stand-in: nothing is decoded, so the host sets the media's length.
        public Duration NaturalDuration { get; set; }

        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event ExceptionRoutedEventHandler MediaFailed;
        public event TypedEventHandler<MediaElement, PartialMediaFailureDetectedEventArgs> PartialMediaFailureDetected;
        public event RoutedEventHandler CurrentStateChanged;
        /// <summary>
        /// SeekCompleted and PartialMediaFailureDetected are never raised here, not even when
        /// Position changes.
        /// </summary>
        public event RoutedEventHandler SeekCompleted;

        public void SetSource(IRandomAccessStream stream, string mimeType)
        {
            Open();
        }

        public void SetMediaStreamSource(IMediaSource source)
        {
            Open();
        }

        public CastingSource GetAsCastingSource()
        {
            return new CastingSource();
        }

        public void Play()
        {
            SetState(MediaElementState.Playing);
        }

        public void Pause()
        {
            SetState(MediaElementState.Paused);
        }

        public void Stop()
        {
            Position = TimeSpan.Zero;
            SetState(MediaElementState.Stopped);
        }

        // Stand-in members: the host raises the end or the failure of the media.
        public void RaiseMediaEnded()
        {
            MediaEnded?.Invoke(this, new RoutedEventArgs());
        }

        public void RaiseMediaFailed(ExceptionRoutedEventArgs e)
        {
            MediaFailed?.Invoke(this, e);
        }

        private void Open()
        {
            Position = TimeSpan.Zero;
            // When no handler is running on this dispatcher, MediaOpened is raised before the
            // Source setter or SetSource returns, so handlers attached afterwards miss it.
            _ = Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                // AutoPlay is not consulted, and the state stays at Opening; the real element goes
                // on to Playing when AutoPlay is set.
                SetState(MediaElementState.Opening);
                MediaOpened?.Invoke(this, new RoutedEventArgs());
            });
        }

        private void SetState(MediaElementState state)
        {
            if (CurrentState != state)
            {
                CurrentState = state;
                CurrentStateChanged?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    public class ButtonBase : Control
    {
        public event RoutedEventHandler Click;
    }

    public class ToggleButton : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;
    }

    public sealed class RepeatButton : ButtonBase
    {
    }
}

namespace Windows.UI.Xaml.Input
{
    public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);

    public delegate void TappedEventHandler(object sender, TappedRoutedEventArgs e);

    public delegate void ManipulationStartedEventHandler(object sender, ManipulationStartedRoutedEventArgs e);

    public delegate void ManipulationCompletedEventHandler(object sender, ManipulationCompletedRoutedEventArgs e);

    public sealed class Pointer
    {
        internal Pointer()
        {
        }
    }

    public sealed class PointerRoutedEventArgs : RoutedEventArgs
    {
        private readonly Point position;
        private readonly bool isLeftButtonPressed;

        // Stand-in: made by the host, with the pointer's position in the window and its left button.
        public PointerRoutedEventArgs(Point position, bool isLeftButtonPressed)
        {
            this.position = position;
            this.isLeftButtonPressed = isLeftButtonPressed;
        }

        public bool Handled { get; set; }
        public Pointer Pointer { get; } = new Pointer();

        public PointerPoint GetCurrentPoint(UIElement relativeTo)
        {
            // The result is the window position less the element's layout origin: a pointer at
            // (120, 80) over an element arranged at (100, 50) gives (20, 30).
            Point origin = relativeTo == null ? new Point() : new Point(relativeTo.LayoutRect.X, relativeTo.LayoutRect.Y);
            return new PointerPoint(new Point(position.X - origin.X, position.Y - origin.Y), new PointerPointProperties(isLeftButtonPressed));
        }
    }

    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class ManipulationStartedRoutedEventArgs : RoutedEventArgs
    {
    }

    public sealed class ManipulationCompletedRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Media
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
    }

    public enum Stretch
    {
        Fill = 1,
        Uniform = 2,
    }

    public sealed class GeneralTransform
    {
        private readonly double offsetX;
        private readonly double offsetY;

        internal GeneralTransform(double offsetX, double offsetY)
        {
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        public Point TransformPoint(Point point)
        {
            return new Point(point.X + offsetX, point.Y + offsetY);
        }
    }

    public sealed class PartialMediaFailureDetectedEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Media.Animation
{
    public sealed class Storyboard
    {
        // Nothing is animated here.
        public void Begin()
        {
        }
    }
}
