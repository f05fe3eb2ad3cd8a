/*
 * Reads, writes and deletes named extended attributes on files by calling the libc getxattr,
 * setxattr and removexattr routines, with values stored as UTF-8 text. Each public method makes
 * one native call and turns its result into a string or bool, with no shared state between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Amazon.CloudDrive.Services.FileSystem
{
    /// <summary>
    ///     On macOS, invoke the libc wrappers for the getxattr/setxattr/removexattr libc routines.
    /// </summary>
    public class ExtendedFileAttributes : IExtendedFileAttributes
    {
        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "getxattr")]
        public static extern long getxattr([MarshalAs(UnmanagedType.LPStr)] string path,
            [MarshalAs(UnmanagedType.LPStr)] string name, byte[] value, ulong size, uint position, int options);

        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "setxattr")]
        public static extern long setxattr([MarshalAs(UnmanagedType.LPStr)] string path,
            [MarshalAs(UnmanagedType.LPStr)] string name, byte[] value, ulong size, uint position, int options);

        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "removexattr")]
        public static extern long removexattr([MarshalAs(UnmanagedType.LPStr)] string path,
            [MarshalAs(UnmanagedType.LPStr)] string name, int options);

        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "__error")]
        public static extern IntPtr errno();

        public string GetAttribute(string filePath, string attributeName)
        {
            // Values longer than 1024 bytes make getxattr fail with a negative result, so they
            // come back as an empty string.
            var value = new byte[1024];

            var length = getxattr(filePath, attributeName, value, 1024, 0, 0);
            // A missing file or attribute also gives a negative result, so an absent attribute
            // looks the same as an empty value.
            if (length < 0)
            {
                return string.Empty;
            }

            // Decodes only the bytes actually returned: for a stored "hello", length is 5.
            return Encoding.UTF8.GetString(value, 0, (int) length);
        }

        public bool SetAttribute(string filePath, string attributeName, string attributeValue)
        {
            // Sends the byte count, not the character count: "é" is one character but two UTF-8
            // bytes.
            var lSize = (ulong) Encoding.UTF8.GetByteCount(attributeValue);
            var value = Encoding.UTF8.GetBytes(attributeValue);

            var result = setxattr(filePath, attributeName, value, lSize, 0, 0);

            // The native call returns 0 on success and -1 on failure.
            return result == 0;
        }

        public bool RemoveAttribute(string filePath, string attributeName)
        {
            var result = removexattr(filePath, attributeName, 0);

            return result == 0;
        }
    }
}
