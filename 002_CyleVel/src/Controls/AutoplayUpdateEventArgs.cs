/*
 * Event data telling listeners whether autoplay is now on or off.
 */
namespace CyleVel.Controls
{
    public sealed partial class AutoplayUpdateEventArgs
    {
        public AutoplayUpdateEventArgs(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }
    }
}
