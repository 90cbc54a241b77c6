/*
 * Pairs a camera angle, or a change of angle, with the operation that produced it.
 */
using Windows.Foundation;

namespace CyleVel.Controls
{
    public sealed partial class CameraUpdateEventArgs
    {
        public CameraUpdateEventArgs(Point position, CameraOperation operation)
        {
            Value = position;
            CameraOperation = operation;
        }
    }
}
