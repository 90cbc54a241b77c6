// Stand-in for the Windows Runtime's media editing types (Windows.Media.Editing): clips and overlays
// hold what they are given; nothing is decoded.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Media.Effects;
using Windows.Storage;
using Windows.UI;

namespace Windows.Media.Editing
{
    public sealed class MediaClip
    {
        private MediaClip()
        {
        }

        public IDictionary<string, string> UserData { get; private set; } = new Dictionary<string, string>();
        public IList<VideoEffectDefinition> VideoEffectDefinitions { get; private set; } = new List<VideoEffectDefinition>();

        public static IAsyncOperation<MediaClip> CreateFromFileAsync(IStorageFile file)
        {
            return Task.FromResult(new MediaClip()).AsAsyncOperation();
        }

        public static MediaClip CreateFromColor(Color color, TimeSpan originalDuration)
        {
            return new MediaClip();
        }

        public MediaClip Clone()
        {
            return new MediaClip
            {
                UserData = new Dictionary<string, string>(UserData),
                VideoEffectDefinitions = new List<VideoEffectDefinition>(VideoEffectDefinitions),
            };
        }
    }

    public sealed class MediaOverlay
    {
        public MediaOverlay(MediaClip clip, Rect position, double opacity)
        {
            Clip = clip;
            Position = position;
        }

        public MediaClip Clip { get; }
        public Rect Position { get; set; }
        public TimeSpan Delay { get; set; }
    }
}

namespace Windows.Media.Effects
{
    public sealed class VideoEffectDefinition
    {
        public VideoEffectDefinition(string activatableClassId, IPropertySet props)
        {
            ActivatableClassId = activatableClassId;
            Properties = props;
        }

        public string ActivatableClassId { get; }
        public IPropertySet Properties { get; }
    }
}
