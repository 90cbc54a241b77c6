/*
 * Lists camera directions plus pointer input, next to an empty event-argument class.
 */
using Windows.System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace CyleVel.Controls
{
    public enum CameraOperation
    {
        DEFAULT, LEFT, RIGHT, UP, DOWN, POINTER
    }

    public sealed class CameraEventArgs
    {
    }
}
