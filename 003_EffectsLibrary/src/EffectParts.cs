using Windows.Graphics.DirectX.Direct3D11;

namespace EffectsLibrary
{
    /// <summary>
    /// Class interface of SingleView360Effect; no member calls go through it.
    /// </summary>
    internal interface IEffect360Class
    {
    }

    /// <summary>
    /// Class interface of MultiView360Effect; no member calls go through it.
    /// </summary>
    internal interface IEffectMulti360Class
    {
    }

    internal sealed partial class SingleView360Effect
    {
        // The pipeline's device, kept from SetEncodingProperties.
        private IDirect3DDevice _MySenderDevice;
    }

    internal sealed partial class MultiView360Effect
    {
        // The pipeline's device, kept from SetEncodingProperties.
        private IDirect3DDevice _MySenderDevice;
    }
}
