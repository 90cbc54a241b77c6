using Windows.Storage;
using Windows.Foundation;

namespace CyleVel.Util
{
    public sealed class SphericalMetadataUtil
    {
        /// <summary>
        /// Returns a Windows Runtime async operation rather than a Task.
        /// </summary>
        public static IAsyncOperation<SphericalMetadata> GetSphericalMetadataAsync(IStorageFile storageFile)
        {
            return null;
        }
    }
}
