/*
 * Event-argument class built from a single bool; it exposes no members.
 */
using Windows.UI.Text;
using Windows.UI.Xaml.Controls;

namespace CyleVel.Util
{
    public sealed class BooleanEventArgs
    {
        public BooleanEventArgs(bool param) { }
    }
}
