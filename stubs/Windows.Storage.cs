// Stand-in for the Windows Runtime's storage (Windows.Storage and below). A StorageFile is a real
// file: a path opens it, and ms-appx:/// resolves to the program's output folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read,
    }

    public interface IStorageItem
    {
    }

    public interface IStorageFile : IStorageItem
    {
        string FileType { get; }
        string Path { get; }
        IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode);
    }

    public sealed class StorageFile : IStorageFile
    {
        private StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string FileType => global::System.IO.Path.GetExtension(Path);

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return (File.Exists(path) ? Task.FromResult(new StorageFile(global::System.IO.Path.GetFullPath(path))) : Task.FromException<StorageFile>(new FileNotFoundException(path))).AsAsyncOperation();
        }

        /// <summary>
        /// The URI's scheme is not checked: its path is always resolved against the output folder
        /// here, while the real method accepts only app URIs such as ms-appx and ms-appdata.
        /// </summary>
        public static IAsyncOperation<StorageFile> GetFileFromApplicationUriAsync(Uri uri)
        {
            return GetFileFromPathAsync(global::System.IO.Path.Combine(AppContext.BaseDirectory, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')));
        }

        /// <summary>
        /// The access mode is ignored, and the file is always opened read-only.
        /// </summary>
        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return Task.FromResult<IRandomAccessStream>(new RandomAccessStream(File.OpenRead(Path))).AsAsyncOperation();
        }
    }

    public static class FileIO
    {
        public static IAsyncOperation<IBuffer> ReadBufferAsync(IStorageFile file)
        {
            return Task.FromResult<IBuffer>(new Streams.Buffer(File.ReadAllBytes(file.Path))).AsAsyncOperation();
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    internal sealed class Buffer : IBuffer
    {
        internal Buffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; }
    }

    public interface IRandomAccessStream : IDisposable
    {
    }

    /// <summary>
    /// A stream over the real file that a StorageFile opened.
    /// </summary>
    internal sealed class RandomAccessStream : IRandomAccessStream
    {
        internal RandomAccessStream(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public enum PhotoOrientation
    {
        Unspecified = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate270 = 6,
        Transverse = 7,
        Rotate90 = 8,
    }
}
