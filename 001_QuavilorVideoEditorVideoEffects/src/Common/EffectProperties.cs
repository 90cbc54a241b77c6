/*
 * Gives each effect a typed view of the property set the pipeline hands it: every setting is a
 * read-only property whose getter calls Get with its default, and Get looks the value up under the
 * calling property's own name. Nothing is cached, so each read looks the key up again and sees the
 * set as it is at that moment. The caption collection wraps each nested property set in a fresh
 * CaptionEffectProperties on every read, so each caption is read the same way as a single effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.Imaging;
using Windows.UI;
using Windows.UI.Text;

namespace Quavilor.VideoEditor.Libraries.Services.Common
{
    /// <summary>
    /// An effect's settings, read from the property set that the pipeline hands to SetProperties.
    /// </summary>
    public interface IEffectProperties
    {
        IPropertySet PropertySet { get; set; }
    }

    /// <summary>
    /// Reads each member from the property set under the member's own name; a missing key or a
    /// missing set gives the member's default. A value of another type is converted, so numbers
    /// given as floats fit integer members and names or numbers fit enum members.
    /// </summary>
    public abstract class EffectProperties : IEffectProperties
    {
        /// <summary>
        /// Null until the caller assigns it; Get treats a null set like an empty one, so every
        /// member then returns its default.
        /// </summary>
        public IPropertySet PropertySet { get; set; }

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so the key is the
        /// property's identifier: renaming a property changes the key it reads, and calling Get
        /// from inside a method would read that method's name.
        /// </summary>
        protected T Get<T>(T defaultValue, [CallerMemberName] string name = null)
        {
            if (PropertySet == null || !PropertySet.TryGetValue(name, out object value))
            {
                return defaultValue;
            }
            if (value is T typedValue)
            {
                return typedValue;
            }
            // Enum members go through text: the value is formatted with the invariant culture and
            // parsed by Enum.Parse, so both the name "Square" and the number 2 give
            // BaloonStyle.Square; a float such as 2.5 formats as "2.5", and Enum.Parse throws on
            // it, as it does on an unknown name.
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            // Other types are converted with Convert.ChangeType: a float 1280 read as ImageWidth
            // becomes 1280u, a negative float read as a uint throws OverflowException, and a value
            // that cannot be converted, such as a string read by a TimeSpan member, throws
            // InvalidCastException.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The captions of a CaptionEffect: "Collection" holds a list of property sets, one per caption,
    /// each read by a CaptionEffectProperties.
    /// </summary>
    public sealed class CaptionEffectPropertiesCollection : EffectProperties
    {
        /// <summary>
        /// Each read builds a new list of new wrappers around the stored sets, and a missing key
        /// yields an empty list. The stored value must already be a sequence of property sets,
        /// because ChangeType cannot produce one.
        /// </summary>
        public List<CaptionEffectProperties> Collection => Get<IEnumerable<IPropertySet>>(new IPropertySet[0]).Select(propertySet => new CaptionEffectProperties { PropertySet = propertySet }).ToList();
    }

    public sealed class CaptionEffectProperties : EffectProperties
    {
        public string Text => Get(string.Empty);
        public Point RelativePosition => Get(new Point(0.1, 0.8));
        public double RelativeWidth => Get(0.8);
        public string FontFamily => Get("Segoe UI");
        public float FontSize => Get(20f);
        public FontWeight FontWeight => Get(FontWeights.Normal);
        public FontStyle FontStyle => Get(FontStyle.Normal);
        public Color ForegroundColor => Get(Colors.White);
        public Color BackgroundColor => Get(Colors.Transparent);
        public bool HasStroke => Get(false);
        public Color StrokeColor => Get(Colors.Black);
        public float StrokeWidth => Get(1f);
        public bool HasUnderline => Get(false);
        public bool HasStrikethrough => Get(false);
        public bool HasShadow => Get(false);
        public bool IsInnerShadow => Get(false);
        public bool HasMultipleColor => Get(false);
        public Color ShadowColor => Get(Colors.Black);
        public float ShadowDistance => Get(2f);
        public double ShadowOpacity => Get(1.0);
        public Commons.BaloonStyle BaloonStyle => Get(Commons.BaloonStyle.None);
        public Color BaloonColor => Get(Colors.White);
        public TimeSpan ClipStart => Get(TimeSpan.Zero);
        public TimeSpan ClipDuration => Get(TimeSpan.Zero);
        public TimeSpan Delay => Get(TimeSpan.Zero);
    }

    public sealed class TitleTextEffectProperties : EffectProperties
    {
        public string MainText => Get(string.Empty);
        public string SubText => Get(string.Empty);
        public string FontFamily => Get("Segoe UI");
        public float FontSize => Get(20f);
        public float SubFontSize => Get(20f);
        public bool IsBold => Get(false);
        public Color ForegroundColor => Get(Colors.White);
        /// <summary>
        /// With all defaults, TextHide plus TextFadeDuration equals Duration: 2.5 s + 0.5 s = 3 s.
        /// </summary>
        public TimeSpan Start => Get(TimeSpan.Zero);
        public TimeSpan TextShow => Get(TimeSpan.Zero);
        public TimeSpan TextFadeDuration => Get(TimeSpan.FromSeconds(0.5));
        public TimeSpan TextHide => Get(TimeSpan.FromSeconds(2.5));
        public TimeSpan Duration => Get(TimeSpan.FromSeconds(3));
    }

    public sealed class CircleEffectProperties : EffectProperties
    {
        /// <summary>
        /// A position read as a number maps by declaration order, from 0 for Center to 9 for
        /// RightDownScaleIn, so reordering or inserting members changes what stored numbers mean;
        /// each place is followed by its ScaleIn form.
        /// </summary>
        public enum CirclePosition
        {
            Center,
            CenterScaleIn,
            LeftUp,
            LeftUpScaleIn,
            RightUp,
            RightUpScaleIn,
            LeftDown,
            LeftDownScaleIn,
            RightDown,
            RightDownScaleIn,
        }

        public CirclePosition Position => Get(CirclePosition.Center);
        public uint ImageWidth => Get(1280u);
        public uint ImageHeight => Get(720u);
        public TimeSpan StartTime => Get(TimeSpan.Zero);
        public TimeSpan Duration => Get(TimeSpan.FromSeconds(2));
    }

    public sealed class FadeEffectProperties : EffectProperties
    {
        public float OpacityFrom => Get(0f);
        public float OpacityTo => Get(1f);
        /// <summary>
        /// Null when the set holds no bitmap under this name.
        /// </summary>
        public SoftwareBitmap FadeSoftwareBitmap => Get<SoftwareBitmap>(null);
        public TimeSpan StartTime => Get(TimeSpan.Zero);
        public TimeSpan Duration => Get(TimeSpan.FromSeconds(2));
    }

    public sealed class KenBurnsEffectProperties : EffectProperties
    {
        public uint ImageWidth => Get(1280u);
        public uint ImageHeight => Get(720u);
        public bool Upside => Get(false);
        public float ScaleStart => Get(1f);
        public float ScaleFinal => Get(1f);
        public Vector2 PosStart => Get(Vector2.Zero);
        public Vector2 PosFinal => Get(Vector2.Zero);
        public TimeSpan StartTime => Get(TimeSpan.Zero);
        public TimeSpan Duration => Get(TimeSpan.FromSeconds(2));
    }

    public sealed class MoveEffectProperties : EffectProperties
    {
        /// <summary>
        /// As with CirclePosition, numbers map by declaration order, from 0 for Down to 7 for
        /// DownToRight.
        /// </summary>
        public enum MoveDirection
        {
            Down,
            Up,
            TopRight,
            BottomRight,
            Left,
            Right,
            DownToLeft,
            DownToRight,
        }

        public MoveDirection Direction => Get(MoveDirection.Down);
        public uint ImageWidth => Get(1280u);
        public uint ImageHeight => Get(720u);
        public TimeSpan StartTime => Get(TimeSpan.Zero);
        public TimeSpan Duration => Get(TimeSpan.FromSeconds(2));
    }

    public sealed class RotateEffectProperties : EffectProperties
    {
        public float Angle => Get(90f);
        public uint ImageWidth => Get(1280u);
        public uint ImageHeight => Get(720u);
    }

    public sealed class TextEffectProperties : EffectProperties
    {
        public string Text => Get(string.Empty);
        public string FontFamily => Get("Segoe UI");
        public float FontSize => Get(20f);
        public Color ForegroundColor => Get(Colors.White);
        public Color OutlineColor => Get(Colors.Black);
        public double xRelativePos => Get(0.0);
        public double yRelativePos => Get(0.0);
        public double RelativeWidth => Get(1.0);
        public TimeSpan Start => Get(TimeSpan.Zero);
        public TimeSpan Duration => Get(TimeSpan.FromSeconds(2));
    }

    public sealed class VolumeEffectProperties : EffectProperties
    {
        public float Volume => Get(1f);
        public TimeSpan Duration => Get(TimeSpan.MaxValue);
    }

    public sealed class ZoomEffectProperties : EffectProperties
    {
        public float Scale => Get(1f);
        public float X => Get(0f);
        public float Y => Get(0f);
    }
}
