/*
 * Declares a class that exposes four routed events, one for each direction; no code in the class
 * raises them.
 */
using Windows.Foundation;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace CyleVel.Controls
{
    public sealed class Camera360Button
    {
        public event RoutedEventHandler Up;
        public event RoutedEventHandler Down;
        public event RoutedEventHandler Left;
        public event RoutedEventHandler Right;
    }
}
