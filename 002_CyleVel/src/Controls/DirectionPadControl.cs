/*
 * Defines a templated four-way direction pad. When its template is applied, it looks up four
 * repeat buttons by name and forwards each button's Click to the matching public Up, Down, Left or
 * Right event. Each event is raised with this control as sender and fresh RoutedEventArgs. Because
 * the buttons are RepeatButtons, holding one down raises its direction event repeatedly.
 */
namespace CyleVel.Controls
{
    internal sealed class DirectionPadControl : Windows.UI.Xaml.Controls.Control
    {
        public DirectionPadControl()
        {
            // Setting the key to this type makes the framework look up the default style, and thus
            // the template holding the named buttons, keyed by DirectionPadControl.
            this.DefaultStyleKey = typeof(DirectionPadControl);
        }

        public event Windows.UI.Xaml.RoutedEventHandler Left;

        private void OnLeft() {
            // With no subscribers the event delegate is null, and invoking it would throw a
            // NullReferenceException; the other three raisers guard the same way.
            if (Left != null)
            {
                Left(this, new Windows.UI.Xaml.RoutedEventArgs());
            }
        }

        public event Windows.UI.Xaml.RoutedEventHandler Right;

        private void OnRight() {
            if (Right != null)
            {
                Right(this, new Windows.UI.Xaml.RoutedEventArgs());
            }
        }

        public event Windows.UI.Xaml.RoutedEventHandler Up;

        private void OnUp() {
            if (Up != null)
            {
                Up(this, new Windows.UI.Xaml.RoutedEventArgs());
            }
        }

        public event Windows.UI.Xaml.RoutedEventHandler Down;

        private void OnDown() {
            if (Down != null)
            {
                Down(this, new Windows.UI.Xaml.RoutedEventArgs());
            }
        }

        /// <summary>
        /// Each lookup stands alone, so a template lacking one part, or using another control type
        /// for it, leaves only that direction silent.
        /// </summary>
        protected override void OnApplyTemplate()
        {
            var up = GetTemplateChild<Windows.UI.Xaml.Controls.Primitives.RepeatButton>("UpBtn");
            if (up != null)
            {
                up.Click += OnUpBtnClick;
            }

            var down = GetTemplateChild<Windows.UI.Xaml.Controls.Primitives.RepeatButton>("DownBtn");
            if ( down != null)
            {
                down.Click += OnDownBtnClick;
            }

            var left = GetTemplateChild<Windows.UI.Xaml.Controls.Primitives.RepeatButton>("LeftBtn");
            if ( left != null)
            {
                left.Click += OnLeftBtnClick;
            }

            var right = GetTemplateChild<Windows.UI.Xaml.Controls.Primitives.RepeatButton>("RightBtn");
            if ( right != null)
            {
                right.Click += OnRightBtnClick;
            }
        }

        private void OnUpBtnClick(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            OnUp();
        }

        private void OnDownBtnClick(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            OnDown();
        }

        private void OnLeftBtnClick(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            OnLeft();
        }

        private void OnRightBtnClick(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            OnRight();
        }

        /// <summary>
        /// Typed wrapper over the base lookup that returns null both for an unknown name and for a
        /// part that is not a T; for example, a plain Button named UpBtn yields null and is not
        /// wired.
        /// </summary>
        private T GetTemplateChild<T>(string name) where T : class
        {
            var child = base.GetTemplateChild(name);
            if (child == null || !(child is T))
            {
                return null;
            }

            return child as T;
        }
    }
}
