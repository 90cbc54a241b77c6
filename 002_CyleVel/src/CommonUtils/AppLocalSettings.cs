using System.Runtime.InteropServices;

namespace Quavilor.Gallery.CommonLibraries.CommonUtils
{
    internal static class AppLocalSettings
    {
        /// <summary>
        /// Whether the machine has an Arm processor; the thumbnail preview is off there.
        /// </summary>
        public static bool IsARMArchitecture
        {
            get { return RuntimeInformation.OSArchitecture == Architecture.Arm || RuntimeInformation.OSArchitecture == Architecture.Arm64; }
        }
    }
}
