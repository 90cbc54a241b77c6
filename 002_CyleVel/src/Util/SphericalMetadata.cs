/*
 * Holds a spherical-video flag and optional initial heading and pitch, which stay null when
 * absent.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Text;
using Windows.UI.Xaml.Controls;

namespace CyleVel.Util
{
    public sealed class SphericalMetadata
    {
        public bool IsSpherical { get; set; }
        public double? HeadingDegrees { get; set; }
        public double? PitchDegrees { get; set; }
    }
}
