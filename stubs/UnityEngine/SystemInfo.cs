// Stand-in for the Unity engine's device description (UnityEngine.SystemInfo): the host machine's processor,
// memory, name and operating system; a null graphics device (nothing is drawn), so no graphics features.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public enum NPOTSupport { None = 0, Restricted = 1, Full = 2 }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        /// <summary>Stable for the machine: a hash of its name.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (SHA1 sha = SHA1.Create())
                {
                    // SHA-1 of the machine name as 40 lowercase hex digits; Unity draws on
                    // hardware details instead.
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// The architecture name, such as X64, not the processor model string Unity reports.
        /// </summary>
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        /// <summary>
        /// Memory the .NET garbage collector may use, which limits can shrink below the installed
        /// memory Unity reports.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

        public static int graphicsDeviceID { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return ""; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsPixelFillrate { get { return -1; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static NPOTSupport npotSupport { get { return NPOTSupport.None; } }
        public static int supportedRenderTargetCount { get { return 0; } }
        public static bool supports3DTextures { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsRenderTextures { get { return false; } }
        public static bool supportsRenderToCubemap { get { return false; } }
        public static bool supportsShadows { get { return false; } }
        public static int supportsStencil { get { return 0; } }
        public static bool supportsVibration { get { return false; } }
    }
}
