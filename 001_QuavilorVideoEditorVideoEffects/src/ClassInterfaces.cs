// Class interfaces that the Windows Runtime component generates for its runtime classes; no member
// calls go through them.
namespace Quavilor.VideoEditor.VideoEffects.Animated
{
    internal interface IKenBurnsEffectPortraitClass
    {
    }
}

namespace Quavilor.VideoEditor.VideoEffects.Audio
{
    internal interface IAudioFadeOutEffectClass
    {
    }
}

namespace Quavilor.VideoEditor.VideoEffects.Static
{
    internal interface IChromaKeyLumiaEffectClass
    {
    }
}
