/*
 * Reads a video file's spherical metadata. The public async wrapper opens the file,
 * FindSphericalXml walks the MP4 box tree for the uuid box holding the RDF/XML, and
 * ParseSphericalXml pulls out the Spherical flag and the initial view heading and pitch. When no
 * such box exists, a default SphericalMetadata comes back, with IsSpherical false and both angles
 * null.
 */
using Windows.Storage;
using Windows.Foundation;
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace CyleVel.Util
{
    public sealed class SphericalMetadataUtil
    {
        // User type of the uuid box that holds the Spherical Video V1 RDF/XML.
        private static readonly Guid SphericalUuid = new Guid("ffcc8263-f855-4a93-8814-587a02521fdd");
        private const string GSphericalNamespace = "http://ns.google.com/videos/1.0/spherical/";

        public static IAsyncOperation<SphericalMetadata> GetSphericalMetadataAsync(IStorageFile storageFile)
        {
            return ReadSphericalMetadataAsync(storageFile).AsAsyncOperation();
        }

        private static async Task<SphericalMetadata> ReadSphericalMetadataAsync(IStorageFile storageFile)
        {
            // The using block closes the file only after the XML bytes have been copied out and
            // parsed.
            using (Stream stream = (await storageFile.OpenAsync(FileAccessMode.Read)).AsStreamForRead())
            {
                // The top-level scan starts at position 0 and is bounded by the full file length.
                byte[] xml = FindSphericalXml(stream, stream.Length);
                // A missing box gives default metadata; malformed XML or non-boolean Spherical
                // text throws from parsing instead.
                return xml == null ? new SphericalMetadata() : ParseSphericalXml(xml);
            }
        }

        /// <summary>
        /// Walks the MP4 boxes up to end, descending through moov and trak, and returns the payload of
        /// the spherical uuid box, or null when there is none.
        /// </summary>
        private static byte[] FindSphericalXml(Stream stream, long end)
        {
            // Each box needs at least an 8-byte header inside end, so trailing bytes shorter than
            // that are ignored.
            while (stream.Position + 8 <= end)
            {
                long start = stream.Position;
                byte[] header = ReadBytes(stream, 8);
                // The size is read unsigned, so values up to 4 GiB stay positive in the long.
                long size = BinaryPrimitives.ReadUInt32BigEndian(header);
                string type = Encoding.ASCII.GetString(header, 4, 4);
                // A size of 1 means a 64-bit size follows the type, which makes the header 16
                // bytes.
                if (size == 1)
                {
                    size = (long)BinaryPrimitives.ReadUInt64BigEndian(ReadBytes(stream, 8));
                }
                else if (size == 0)
                {
                    // A size of 0 means the box runs to end; for example, start 100 with end 1000
                    // gives a size of 900.
                    size = end - start;
                }

                // Container boxes are searched recursively, using their own end as the limit; the
                // stream already sits at the first child because the header was consumed.
                if (type == "moov" || type == "trak")
                {
                    byte[] xml = FindSphericalXml(stream, start + size);
                    if (xml != null)
                    {
                        return xml;
                    }
                }
                else if (type == "uuid" && new Guid(ReadBytes(stream, 16), true) == SphericalUuid)
                {
                    // The payload runs from after the 16-byte user type to the box end; for
                    // example, a box at 200 of size 1024 gives 200+1024-224 = 1000 bytes.
                    return ReadBytes(stream, (int)(start + size - stream.Position));
                }
                // This jumps to the next sibling however much of the current box was read,
                // including after a failed recursive search or a non-matching uuid.
                stream.Position = start + size;
            }
            return null;
        }

        private static SphericalMetadata ParseSphericalXml(byte[] xml)
        {
            XmlDocument document = new XmlDocument();
            using (MemoryStream xmlStream = new MemoryStream(xml))
            {
                document.Load(xmlStream);
            }
            XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
            namespaces.AddNamespace("GSpherical", GSphericalNamespace);
            // The prefix is bound only in the manager, so matching goes by namespace URI whatever
            // prefix the XML uses, and // finds the element at any depth.
            XmlNode spherical = document.SelectSingleNode("//GSpherical:Spherical", namespaces);
            // A missing Spherical element means not spherical.
            return new SphericalMetadata
            {
                IsSpherical = spherical != null && bool.Parse(spherical.InnerText),
                HeadingDegrees = ReadDegrees(document.SelectSingleNode("//GSpherical:InitialViewHeadingDegrees", namespaces)),
                PitchDegrees = ReadDegrees(document.SelectSingleNode("//GSpherical:InitialViewPitchDegrees", namespaces)),
            };
        }

        private static double? ReadDegrees(XmlNode node)
        {
            // The invariant culture makes "90.5" parse with a dot whatever the user's locale.
            return node == null ? (double?)null : double.Parse(node.InnerText, CultureInfo.InvariantCulture);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            // ReadExactly throws when the stream ends early, so a truncated file fails the whole
            // read rather than yielding partial bytes.
            stream.ReadExactly(bytes);
            return bytes;
        }
    }
}
