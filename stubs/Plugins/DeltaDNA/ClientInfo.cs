// Stand-in for DeltaDNA.ClientInfo (DeltaDNA analytics SDK; the real SDK is not available here).
using System;
using System.Runtime.InteropServices;

namespace DeltaDNA
{
    /// <summary>
    /// Device details, read from the machine this runs on.
    /// </summary>
    public static class ClientInfo
    {
        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public static string DeviceType
        {
            get { return "PC"; }
        }

        public static string DeviceModel
        {
            get { return RuntimeInformation.OSArchitecture.ToString(); }
        }

        public static string OperatingSystem
        {
            get
            {
                if (System.OperatingSystem.IsWindows())
                {
                    return "WINDOWS";
                }
                if (System.OperatingSystem.IsMacOS())
                {
                    return "OSX";
                }
                return "LINUX";
            }
        }

        public static string OperatingSystemVersion
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }
    }
}
