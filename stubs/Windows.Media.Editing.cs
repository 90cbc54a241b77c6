// Stand-in for the Windows Runtime's media editing types (Windows.Media.Editing, with the encoding
// profile a composition gives): clips, compositions and overlays hold what they are given; nothing is
// decoded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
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

    public enum VideoFramePrecision
    {
        NearestFrame,
    }

    /// <summary>
    /// Holds its clips. Nothing is decoded, so it has no length and no video size, and a thumbnail or a
    /// media stream source made from it holds no pictures.
    /// </summary>
    public sealed class MediaComposition
    {
        public IList<MediaClip> Clips { get; private set; } = new List<MediaClip>();
        public TimeSpan Duration => TimeSpan.Zero;

        public MediaComposition Clone()
        {
            return new MediaComposition { Clips = Clips.Select(clip => clip.Clone()).ToList() };
        }

        public MediaEncodingProfile CreateDefaultEncodingProfile()
        {
            return new MediaEncodingProfile { Video = new VideoEncodingProperties() };
        }

        public IAsyncOperation<ImageStream> GetThumbnailAsync(TimeSpan timeFromStart, int scaledWidth, int scaledHeight, VideoFramePrecision framePrecision)
        {
            return Task.FromResult(new ImageStream()).AsAsyncOperation();
        }

        public MediaStreamSource GenerateMediaStreamSource()
        {
            return new MediaStreamSource();
        }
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

namespace Windows.Media.MediaProperties
{
    public sealed class MediaEncodingProfile
    {
        public VideoEncodingProperties Video { get; set; }
    }
}
