/*
 * Builds small MP4 files byte by byte and checks that SphericalMetadataUtil finds the spherical
 * flag and initial view angles in a uuid box inside a trak. Box and LargeBox write ISO base media
 * boxes with 32-bit or 64-bit sizes, and Uuid and Spherical wrap the metadata XML. File, Movie and
 * Write lay the boxes out and save them to disk. Each test writes its own file name and blocks on
 * the async reader.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Text;
using CyleVel.Util;
using Windows.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Writes MP4 box trees into files beside the tests, with or without the Spherical Video V1 box.
    /// </summary>
    internal static class Mp4
    {
        public static byte[] Box(string type, params byte[][] content)
        {
            // Four placeholder bytes come first, then the type and the content parts. The
            // placeholder is then overwritten with the big-endian total length, header included,
            // so Box("free") is 8 bytes with size 8.
            byte[] box = new byte[4].Concat(Encoding.ASCII.GetBytes(type)).Concat(content.SelectMany(part => part)).ToArray();
            BinaryPrimitives.WriteUInt32BigEndian(box, (uint)box.Length);
            return box;
        }

        /// <summary>
        /// A box whose size is in the 64-bit field after its type.
        /// </summary>
        public static byte[] LargeBox(string type, byte[] content)
        {
            byte[] box = new byte[16 + content.Length];
            // A size field of 1 tells a reader to take the size from the 64-bit field at offset 8.
            // The 16-byte header counts toward that size, so 8 bytes of content give 24.
            BinaryPrimitives.WriteUInt32BigEndian(box, 1);
            Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
            BinaryPrimitives.WriteUInt64BigEndian(box.AsSpan(8), (ulong)box.Length);
            content.CopyTo(box, 16);
            return box;
        }

        public static byte[] Uuid(string userType, string gsphericalElements)
        {
            string xml = "<?xml version=\"1.0\"?><rdf:SphericalVideo xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:GSpherical=\"http://ns.google.com/videos/1.0/spherical/\">" + gsphericalElements + "</rdf:SphericalVideo>";
            // ToByteArray(true) writes the GUID big-endian, so the 16 bytes after the type follow
            // the order of its text form.
            return Box("uuid", Guid.Parse(userType).ToByteArray(true), Encoding.UTF8.GetBytes(xml));
        }

        public static byte[] Spherical(string heading, string pitch)
        {
            // The heading and pitch elements are written only when given, so null leaves that
            // angle out of the XML entirely.
            return Uuid("ffcc8263-f855-4a93-8814-587a02521fdd", "<GSpherical:Spherical>true</GSpherical:Spherical><GSpherical:ProjectionType>equirectangular</GSpherical:ProjectionType>"
                + (heading == null ? "" : "<GSpherical:InitialViewHeadingDegrees>" + heading + "</GSpherical:InitialViewHeadingDegrees>")
                + (pitch == null ? "" : "<GSpherical:InitialViewPitchDegrees>" + pitch + "</GSpherical:InitialViewPitchDegrees>"));
        }

        /// <summary>
        /// ftyp, then moov holding one trak with a tkhd and the given boxes, then mdat.
        /// </summary>
        public static StorageFile File(string name, params byte[][] trakBoxes)
        {
            return Movie(name, 0, 0, 0, trakBoxes);
        }

        /// <summary>
        /// As File, with the movie's length in seconds in mvhd and the track's size in tkhd.
        /// </summary>
        public static StorageFile Movie(string name, uint seconds, uint width, uint height, params byte[][] trakBoxes)
        {
            byte[] mvhd = new byte[100];
            // In the version 0 mvhd layout, the timescale of 1000 is at offset 12 and the duration
            // at offset 16 is in those units, so 3 seconds becomes 3000.
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(12), 1000);
            BinaryPrimitives.WriteUInt32BigEndian(mvhd.AsSpan(16), seconds * 1000);
            byte[] tkhd = new byte[84];
            // The tkhd width and height are 16.16 fixed-point values at offsets 76 and 80, hence
            // the shift by 16.
            BinaryPrimitives.WriteUInt32BigEndian(tkhd.AsSpan(76), width << 16);
            BinaryPrimitives.WriteUInt32BigEndian(tkhd.AsSpan(80), height << 16);
            return Write(name, Box("ftyp", Encoding.ASCII.GetBytes("isom\0\0\u0002\0isommp41")), Box("moov", Box("mvhd", mvhd), Box("trak", new[] { Box("tkhd", tkhd) }.Concat(trakBoxes).ToArray())), Box("mdat", new byte[32]));
        }

        public static StorageFile Write(string name, params byte[][] boxes)
        {
            // Files go into a media folder beside the test binaries. The folder is created if
            // absent, and a file of the same name is overwritten.
            string path = Path.Combine(AppContext.BaseDirectory, "media", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, boxes.SelectMany(box => box).ToArray());
            return StorageFile.GetFileFromPathAsync(path).GetAwaiter().GetResult();
        }
    }

    public class SphericalMetadataTests
    {
        private static SphericalMetadata Read(StorageFile file)
        {
            return SphericalMetadataUtil.GetSphericalMetadataAsync(file).GetAwaiter().GetResult();
        }

        [Fact]
        public void ReadsTheSphericalFlagAndTheInitialViewOfAV1File()
        {
            SphericalMetadata metadata = Read(Mp4.File("metadata-spherical.mp4", Mp4.Spherical("90", "-10.5")));

            Assert.True(metadata.IsSpherical);
            Assert.Equal(90, metadata.HeadingDegrees);
            Assert.Equal(-10.5, metadata.PitchDegrees);
        }

        [Theory]
        [InlineData("no uuid box")]
        [InlineData("other user type")]
        [InlineData("spherical false")]
        public void AFileWithoutSphericalMetadataIsNotSpherical(string content)
        {
            // The three negative cases are: no uuid box at all, a uuid box with a different user
            // type, and the expected user type with Spherical false although a heading is present.
            byte[] box = content == "no uuid box" ? Mp4.Box("free")
                : content == "other user type" ? Mp4.Uuid("be7acfcb-97a9-42e8-9c71-999491e3afac", "<GSpherical:Spherical>true</GSpherical:Spherical>")
                : Mp4.Uuid("ffcc8263-f855-4a93-8814-587a02521fdd", "<GSpherical:Spherical>false</GSpherical:Spherical><GSpherical:InitialViewHeadingDegrees>90</GSpherical:InitialViewHeadingDegrees>");

            SphericalMetadata metadata = Read(Mp4.File("metadata-" + content.Replace(' ', '-') + ".mp4", box));

            Assert.False(metadata.IsSpherical);
        }

        [Fact]
        public void WalksPastLargeBoxesToMoovAndLeavesAbsentAnglesUnset()
        {
            // The first trak holds only a tkhd. The second puts a 64-bit-size free box before a
            // Spherical box with no angles, so the reader must get past the first trak and step
            // over the large box.
            byte[] moov = Mp4.Box("moov", Mp4.Box("trak", Mp4.Box("tkhd", new byte[84])), Mp4.Box("trak", Mp4.LargeBox("free", new byte[8]), Mp4.Spherical(null, null)));

            // An empty ftyp and a large mdat precede moov, so moov is reached only by skipping the
            // mdat through its 64-bit size.
            SphericalMetadata metadata = Read(Mp4.Write("metadata-large.mp4", Mp4.Box("ftyp"), Mp4.LargeBox("mdat", new byte[64]), moov));

            Assert.True(metadata.IsSpherical);
            Assert.Null(metadata.HeadingDegrees);
            Assert.Null(metadata.PitchDegrees);
        }
    }
}
