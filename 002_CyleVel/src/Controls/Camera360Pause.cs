/*
 * Holds pause state as auto-properties: a paused flag, the two float angles at which the view was
 * paused, and an autoplay flag. The bitmap, canvas and reset methods have empty bodies, so calling
 * them leaves every one of these properties as it was.
 */
using CyleVel.Util;
using Windows.Graphics.Imaging;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace CyleVel.Controls
{
    public sealed class Camera360Pause
    {
        // Property
        public bool IsPaused
        {
            set;
            get;
        }

        public float PausedAngleX
        {
            set;
            get;
        }

        public float PausedAngleY
        {
            set;
            get;
        }

        public bool IsAutoplayEnabled
        {
            set;
            get;
        }

        public void SetBitmap(SoftwareBitmap softwareBitmap)
        {
        }

        public void ClearBitmap()
        {
        }

        public void StartCanvas()
        {
        }

        public void PauseCanvas()
        {
        }

        public void ResetState(bool isAutoplayEnabled)
        {
        }
    }
}
