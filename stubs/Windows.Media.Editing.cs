// Stand-in for the Windows Runtime's media editing types (Windows.Media.Editing, with the encoding
// profile a composition gives): clips, compositions and overlays hold what they are given; a clip made
// from a file reads its length and video size from the file's MP4 box tree; nothing is decoded.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
        internal TimeSpan OriginalDuration { get; private set; }
        internal uint Width { get; private set; }
        internal uint Height { get; private set; }

        /// <summary>
        /// The length is moov/mvhd's duration over its timescale; the size is the 16.16 width and height at
        /// the end of the first moov/trak/tkhd that has one. A file without them gives 0 and 0x0.
        /// </summary>
        public static IAsyncOperation<MediaClip> CreateFromFileAsync(IStorageFile file)
        {
            MediaClip clip = new MediaClip();
            using (FileStream stream = File.OpenRead(file.Path))
            {
                foreach (var moov in Boxes(stream, 0, stream.Length).Where(box => box.Type == "moov"))
                {
                    foreach (var box in Boxes(stream, moov.Start, moov.End))
                    {
                        if (box.Type == "mvhd")
                        {
                            byte[] mvhd = Read(stream, box.Start, 32);
                            bool version1 = mvhd[0] == 1;
                            uint timescale = BinaryPrimitives.ReadUInt32BigEndian(mvhd.AsSpan(version1 ? 20 : 12));
                            ulong duration = version1 ? BinaryPrimitives.ReadUInt64BigEndian(mvhd.AsSpan(24)) : BinaryPrimitives.ReadUInt32BigEndian(mvhd.AsSpan(16));
                            clip.OriginalDuration = timescale == 0 ? TimeSpan.Zero : TimeSpan.FromSeconds((double)duration / timescale);
                        }
                        else if (box.Type == "trak" && clip.Width == 0)
                        {
                            foreach (var tkhd in Boxes(stream, box.Start, box.End).Where(child => child.Type == "tkhd"))
                            {
                                byte[] size = Read(stream, tkhd.End - 8, 8);
                                clip.Width = BinaryPrimitives.ReadUInt32BigEndian(size) >> 16;
                                clip.Height = BinaryPrimitives.ReadUInt32BigEndian(size.AsSpan(4)) >> 16;
                            }
                        }
                    }
                }
            }
            return Task.FromResult(clip).AsAsyncOperation();
        }

        /// <summary>
        /// The boxes between start and end: each one's type and where its content starts and ends. Only
        /// their headers are read.
        /// </summary>
        private static IEnumerable<(string Type, long Start, long End)> Boxes(Stream stream, long start, long end)
        {
            while (end - start >= 8)
            {
                byte[] header = Read(stream, start, 8);
                long size = BinaryPrimitives.ReadUInt32BigEndian(header);
                int headerSize = 8;
                if (size == 1 && end - start >= 16)
                {
                    size = (long)BinaryPrimitives.ReadUInt64BigEndian(Read(stream, start + 8, 8));
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = end - start;
                }
                if (size < headerSize)
                {
                    yield break;
                }
                long boxEnd = Math.Min(start + size, end);
                yield return (Encoding.ASCII.GetString(header, 4, 4), start + headerSize, boxEnd);
                start = boxEnd;
            }
        }

        private static byte[] Read(Stream stream, long position, int count)
        {
            byte[] bytes = new byte[count];
            stream.Position = position;
            stream.ReadExactly(bytes);
            return bytes;
        }

        public static MediaClip CreateFromColor(Color color, TimeSpan originalDuration)
        {
            return new MediaClip { OriginalDuration = originalDuration };
        }

        public MediaClip Clone()
        {
            return new MediaClip
            {
                UserData = new Dictionary<string, string>(UserData),
                VideoEffectDefinitions = new List<VideoEffectDefinition>(VideoEffectDefinitions),
                OriginalDuration = OriginalDuration,
                Width = Width,
                Height = Height,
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
    /// Holds its clips. Its length is theirs and its video size the first one's. Nothing is decoded, so
    /// a thumbnail keeps only what it was taken from, and a media stream source made from it holds no
    /// pictures.
    /// </summary>
    public sealed class MediaComposition
    {
        public IList<MediaClip> Clips { get; private set; } = new List<MediaClip>();
        public TimeSpan Duration => new TimeSpan(Clips.Sum(clip => clip.OriginalDuration.Ticks));

        public MediaComposition Clone()
        {
            return new MediaComposition { Clips = Clips.Select(clip => clip.Clone()).ToList() };
        }

        public MediaEncodingProfile CreateDefaultEncodingProfile()
        {
            return new MediaEncodingProfile { Video = new VideoEncodingProperties { Width = Clips.FirstOrDefault()?.Width ?? 0, Height = Clips.FirstOrDefault()?.Height ?? 0 } };
        }

        public IAsyncOperation<ImageStream> GetThumbnailAsync(TimeSpan timeFromStart, int scaledWidth, int scaledHeight, VideoFramePrecision framePrecision)
        {
            return Task.FromResult(new ImageStream(timeFromStart, scaledWidth, scaledHeight, Clips[0].VideoEffectDefinitions.ToList())).AsAsyncOperation();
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
