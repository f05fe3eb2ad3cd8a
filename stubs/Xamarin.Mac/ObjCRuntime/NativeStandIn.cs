// Stand-in for the macOS system libraries the app imports: maps their paths to the native stand-in
// (stubs/native) and reads and writes the stand-in's native string objects.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace ObjCRuntime
{
    public static class NativeStandIn
    {
        public const string LibraryName = "libmacos-standin.so";
        const int StringMagic = 0x43465374; // 'CFSt', as in stubs/native/macos_standin.c

        static string LibraryPath => Path.Combine(Path.GetDirectoryName(typeof(NativeStandIn).Assembly.Location) ?? AppContext.BaseDirectory, LibraryName);

        // Library paths of macOS that the native stand-in takes the place of.
        public static string MapLibrary(string name)
        {
            if (name == null)
            {
                return null;
            }

            if (name == LibraryName || name == "libmacos-standin" || name == "macos-standin")
            {
                return LibraryPath;
            }

            bool mac = name.StartsWith("/usr/lib/libSystem", StringComparison.Ordinal)
                || name.StartsWith("/System/Library/Frameworks/", StringComparison.Ordinal)
                || name == "libSystem" || name == "libc";
            return mac ? LibraryPath : null;
        }

        // Routes the assembly's DllImports of macOS libraries to the native stand-in (once per assembly).
        public static void Install(Assembly assembly)
        {
            try
            {
                NativeLibrary.SetDllImportResolver(assembly, Resolve);
            }
            catch (InvalidOperationException)
            {
                // A resolver is already set for this assembly.
            }
        }

        static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? path)
        {
            string mapped = MapLibrary(name);
            return mapped != null && NativeLibrary.TryLoad(mapped, out IntPtr handle) ? handle : IntPtr.Zero;
        }

        internal static IntPtr AllocString(string value)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(value);
            IntPtr p = Marshal.AllocHGlobal(8 + utf8.Length + 1);
            Marshal.WriteInt32(p, StringMagic);
            Marshal.WriteInt32(p, 4, utf8.Length);
            Marshal.Copy(utf8, 0, p + 8, utf8.Length);
            Marshal.WriteByte(p, 8 + utf8.Length, 0);
            return p;
        }

        internal static string ReadString(IntPtr p) =>
            Marshal.ReadInt32(p) == StringMagic ? Marshal.PtrToStringUTF8(p + 8, Marshal.ReadInt32(p, 4)) : null;
    }
}
