// Stand-in for Win2D's effects (Microsoft.Graphics.Canvas.Effects) and the Windows Runtime's effect
// interfaces (Windows.Graphics.Effects). An effect only holds its properties and sources; nothing is
// computed. Drawn, it is recorded on the target surface, and it prints as its type with its
// properties and sources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Windows.Graphics.Effects;
using Windows.UI;

namespace Windows.Graphics.Effects
{
    public interface IGraphicsEffectSource
    {
    }

    public interface IGraphicsEffect : IGraphicsEffectSource
    {
    }
}

namespace Microsoft.Graphics.Canvas.Effects
{
    public enum EffectOptimization
    {
        Speed,
    }

    public enum BlendEffectMode
    {
        Screen,
    }

    /// <summary>
    /// What every effect shares here: it prints as its type with its properties and sources.
    /// </summary>
    public abstract class CanvasEffect : IGraphicsEffect, ICanvasImage, IDisposable
    {
        public void Dispose()
        {
        }

        public override string ToString()
        {
            return Description.Of(this);
        }
    }

    public sealed class ArithmeticCompositeEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source1 { get; set; }
        public IGraphicsEffectSource Source2 { get; set; }
    }

    public sealed class BlendEffect : CanvasEffect
    {
        public IGraphicsEffectSource Background { get; set; }
        public IGraphicsEffectSource Foreground { get; set; }
        public BlendEffectMode Mode { get; set; }
    }

    public sealed class ChromaKeyEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        public float Tolerance { get; set; }
        public bool Feather { get; set; }
    }

    public sealed class CompositeEffect : CanvasEffect
    {
        public IList<IGraphicsEffectSource> Sources { get; } = new List<IGraphicsEffectSource>();
    }

    public sealed class GaussianBlurEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        public EffectOptimization Optimization { get; set; }
    }

    public sealed class GrayscaleEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
    }

    public sealed class InvertEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
    }

    public sealed class LinearTransferEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        public float RedOffset { get; set; }
        public float GreenOffset { get; set; }
        public float BlueOffset { get; set; }
        /// <summary>
        /// Slopes start at 0 here, not at Win2D's default of 1, so a slope left unset records as 0.
        /// </summary>
        public float RedSlope { get; set; }
        public float GreenSlope { get; set; }
        public float BlueSlope { get; set; }
        public float AlphaSlope { get; set; }
    }

    public sealed class LuminanceToAlphaEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
    }

    public sealed class PixelShaderEffect : CanvasEffect
    {
        /// <summary>
        /// The shader bytes are ignored and nothing is checked, where Win2D's constructor loads the
        /// compiled shader and throws on bytes it cannot load.
        /// </summary>
        public PixelShaderEffect(byte[] shaderCode)
        {
        }

        public IGraphicsEffectSource Source1 { get; set; }
    }

    public sealed class PosterizeEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        /// <summary>
        /// Value counts start at 0 here, where Win2D starts each at 4.
        /// </summary>
        public int RedValueCount { get; set; }
        public int GreenValueCount { get; set; }
        public int BlueValueCount { get; set; }
    }

    public sealed class SaturationEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        /// <summary>
        /// Starts at 0 here, where Win2D's default saturation is 0.5.
        /// </summary>
        public float Saturation { get; set; }
    }

    public sealed class ScaleEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        /// <summary>
        /// Starts as a zero vector here, where Win2D's default scale is (1, 1).
        /// </summary>
        public Vector2 Scale { get; set; }
        public CanvasImageInterpolation InterpolationMode { get; set; }
    }

    public sealed class SepiaEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
    }

    public sealed class ShadowEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        public float BlurAmount { get; set; }
        public Color ShadowColor { get; set; }
    }

    public sealed class TintEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        public Color Color { get; set; }
    }

    public sealed class Transform2DEffect : CanvasEffect
    {
        public IGraphicsEffectSource Source { get; set; }
        public Matrix3x2 TransformMatrix { get; set; }
        public CanvasImageInterpolation InterpolationMode { get; set; } = CanvasImageInterpolation.Linear;
    }
}

namespace Microsoft.Graphics.Canvas
{
    /// <summary>
    /// Prints a stand-in object as its type with its public properties, a list as its items.
    /// </summary>
    internal static class Description
    {
        internal static string Of(object instance)
        {
            return instance.GetType().Name + "(" + string.Join(", ", instance.GetType().GetProperties().Select(property => property.Name + "=" + Value(property.GetValue(instance)))) + ")";
        }

        private static string Value(object value)
        {
            return value == null ? "null" : value is string ? value.ToString() : value is IEnumerable items ? "[" + string.Join(", ", items.Cast<object>()) + "]" : value.ToString();
        }
    }
}
