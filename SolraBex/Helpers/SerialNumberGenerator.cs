/*
 * Produces an identifier for this machine and user and caches it in a file under local storage.
 * GetSerialNumber reuses the cached value when it is 31 to 35 characters long. Otherwise it builds
 * a value from the hardware UUID plus a hash of the platform serial number, both read from IOKit
 * through DeviceInfo. If both are empty it falls back to a random GUID, then hashes the result
 * with the user name and stores it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Foundation;

namespace Amazon.CloudDrive.Helpers
{
    public static class SerialNumberGenerator
    {
        private const string IOKitLibrary = "/System/Library/Frameworks/IOKit.framework/IOKit";

        [DllImport(IOKitLibrary, EntryPoint = "IOServiceGetMatchingService")]
        private static extern uint IOServiceGetMatchingService(uint masterPort, IntPtr matching);

        [DllImport(IOKitLibrary, EntryPoint = "IOServiceMatching")]
        private static extern IntPtr IOServiceMatching(string s);

        [DllImport(IOKitLibrary, EntryPoint = "IORegistryEntryCreateCFProperty")]
        private static extern IntPtr IORegistryEntryCreateCFProperty(
            uint     entry,
            IntPtr   key,
            IntPtr   allocator,
            uint     options);

        [DllImport(IOKitLibrary, EntryPoint = "IOObjectRelease")]
        private static extern int IOObjectRelease(uint o);

        /// <summary>
        /// Any read failure is swallowed and returns an empty string, which the caller treats as no
        /// cached value.
        /// </summary>
        private static string GetStoredSerialNumber()
        {
            string filePath = Path.Combine(Constants.LocalStoragePath, "serial-number");
            try
            {
                if (File.Exists(filePath))
                {
                    return File.ReadAllText(filePath);
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        private static void StoreSerialNumber(string serialNumber)
        {
            // The file gets the value with dashes removed and lowercased, while GetSerialNumber
            // returns the unaltered value on the run that generates it.
            serialNumber = serialNumber.Replace("-", "").ToLowerInvariant();
            string filePath = Path.Combine(Constants.LocalStoragePath, "serial-number");
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                File.WriteAllText(filePath, serialNumber);
            }
            catch
            {
            }
        }

        public static string GetSerialNumber()
        {
            string serialNumberPre = GetStoredSerialNumber();
            // Only a cached value of 31 to 35 characters is reused; an empty, missing or
            // differently sized value leads to regeneration.
            if (!string.IsNullOrWhiteSpace(serialNumberPre) &&
                serialNumberPre.Length > 30 &&
                serialNumberPre.Length < 36)
            {
                return serialNumberPre;
            }

            // Each hardware lookup is guarded on its own, so one failing still lets the other
            // contribute. If this lookup throws, serialNumberPre keeps whatever was read from the
            // file.
            try
            {
                serialNumberPre = DeviceInfo.HardwareUuid;
            }
            catch
            {
            }

            try
            {
                serialNumberPre += DeviceInfo.SerialNumber.ToHashString();
            }
            catch
            {
            }

            if (String.IsNullOrEmpty(serialNumberPre))
            {
                serialNumberPre = Guid.NewGuid().ToString("n");
            }

            // Hashing in the user name gives each account on the same machine a different
            // identifier.
            serialNumberPre = (serialNumberPre + Environment.UserName).ToHashString();

            StoreSerialNumber(serialNumberPre);
            return serialNumberPre;
        }

        public static class DeviceInfo
        {
            public static string SerialNumber => GetInfo("IOPlatformSerialNumber");
            public static string HardwareUuid => GetInfo("IOPlatformUUID");

            public static string GetInfo(string key)
            {
                if (key == null)
                {
                    throw new ArgumentNullException(nameof(key));
                }

                string ret = string.Empty;
                // A zero return means no platform expert service matched, and the empty default is
                // returned.
                uint platformExpert = IOServiceGetMatchingService(0,
                    IOServiceMatching("IOPlatformExpertDevice"));
                if (platformExpert != 0)
                {
                    NSString nsKey = new NSString(key);
                    IntPtr s = IORegistryEntryCreateCFProperty(platformExpert, nsKey.Handle,
                        IntPtr.Zero, 0);
                    // If the property is missing, the handle is zero and the result stays empty.
                    if (s != IntPtr.Zero)
                    {
                        ret = NSString.FromHandle(s);
                    }
                    // Releases the service object obtained from IOServiceGetMatchingService.
                    IOObjectRelease(platformExpert);
                }
                return ret;
            }
        }
    }
}
