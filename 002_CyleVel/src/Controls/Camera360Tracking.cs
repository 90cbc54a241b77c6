/*
 * Declares a XAML control that exposes camera angles, per-axis tracking sensitivities and autoplay
 * flags as plain auto-properties, along with events for camera and autoplay updates. Its two
 * methods have empty bodies, so neither one changes any of that state.
 */
using System;
using System.Numerics;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace CyleVel.Controls
{
    public sealed class Camera360Tracking : Control
    {
        // Property
        public double CameraAngleX
        {
            get;
            set;
        }

        public double CameraAngleY
        {
            get;
            set;
        }

        public bool IsAutoplayEnabled
        {
            get;
            set;
        }

        public bool CanAutoplay
        {
            get;
            set;
        }

        public double TrackingXSensitive
        {
            get;
            set;
        }

        public double TrackingYSensitive
        {
            get;
            set;
        }

        public event EventHandler<CameraEventArgs> CameraUpdated;

        public event EventHandler<AutoplayUpdateEventArgs> AutoplayUpdated;

        /// <summary>
        /// Sets no property, so the angles and sensitivities start at 0 and both autoplay flags
        /// start at false.
        /// </summary>
        public Camera360Tracking() { }

        public void HideFourDirectionsButton()
        {
        }

        public void ResetState(bool isAutoplayEnabled)
        {
        }
    }
}
