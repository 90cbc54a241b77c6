using System;
using System.Globalization;
using System.Linq;
using Windows.Foundation;
using Windows.Media.Editing;
using Windows.Storage.FileProperties;

namespace Quavilor.VideoEditor.Libraries.Services.Common
{
    /// <summary>
    /// A clip's overlay settings, kept as text in its UserData under the method's name less "Get":
    /// a rect as "x,y,width,height", times as TimeSpan text (handed back in ticks), flags as
    /// True/False and the photo orientation by name. A missing setting reads as not rotated, no Ken
    /// Burns, a photo in its normal orientation; ClipRect has no default.
    /// </summary>
    public static class MediaClipExtensions
    {
        public static int GetOverlayRotation(this MediaClip clip)
        {
            return int.Parse(Read(clip, "OverlayRotation", "0"), CultureInfo.InvariantCulture);
        }

        public static Rect GetClipRect(this MediaClip clip)
        {
            double[] values = clip.UserData["ClipRect"].Split(',').Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
            return new Rect(values[0], values[1], values[2], values[3]);
        }

        public static long GetKenburnsStartTime(this MediaClip clip)
        {
            return TimeSpan.Parse(Read(clip, "KenburnsStartTime", "0"), CultureInfo.InvariantCulture).Ticks;
        }

        public static long GetKenburnsDuration(this MediaClip clip)
        {
            return TimeSpan.Parse(Read(clip, "KenburnsDuration", "0"), CultureInfo.InvariantCulture).Ticks;
        }

        public static bool GetIsVideo(this MediaClip clip)
        {
            return bool.Parse(Read(clip, "IsVideo", bool.FalseString));
        }

        public static PhotoOrientation GetPhotoOrientationValue(this MediaClip clip)
        {
            return Enum.Parse<PhotoOrientation>(Read(clip, "PhotoOrientationValue", nameof(PhotoOrientation.Normal)));
        }

        public static bool HasKenburns(this MediaClip clip)
        {
            return bool.Parse(Read(clip, "HasKenburns", bool.FalseString));
        }

        public static bool IsUpside(this MediaClip clip)
        {
            return bool.Parse(Read(clip, "IsUpside", bool.FalseString));
        }

        private static string Read(MediaClip clip, string key, string defaultValue)
        {
            return clip.UserData.TryGetValue(key, out string value) ? value : defaultValue;
        }
    }
}
