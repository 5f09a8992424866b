// Stand-in for UnityEngine.SystemInfo (Unity engine): fixed device description; the device id is stable per data folder.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        // MD5 hex of the data folder path: the same folder gives the same device.
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] h = MD5.HashData(Encoding.UTF8.GetBytes(System.IO.Path.GetFullPath(Engine.DataPath)));
                return Convert.ToHexString(h).ToLowerInvariant();
            }
        }
        public static string deviceName => "Stand-in Device";
        public static int systemMemorySize => 4096;
        public static int graphicsMemorySize => 1024;
    }
}
