/*
 * Loads a native dynamic library from the app bundle's Contents/MonoBundle folder with dlopen, one
 * attempt at a time behind a single lock. TryLoad normalises the name through TryFind, which
 * checks the one path yielded by GetSearchPaths, then opens the file and keeps dlerror's text as
 * the inner exception. A missing file or a failed open either throws DllNotFoundException or logs
 * a fatal entry and returns false, depending on throwWhenNotExists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;
using JetBrains.Annotations;
using ObjCRuntime;

namespace Amazon.CloudDrive.Infrastructure.Native
{
    public static class NativeLibraryLoader
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// The flag also throws when the file exists but dlopen fails, not only when the file is
        /// absent.
        /// </summary>
        public static bool TryLoad([NotNull] string libName, bool throwWhenNotExists = false)
        {
            if (libName == null)
                throw new ArgumentNullException(nameof(libName));

            var found = false;
            var loaded = false;
            Exception e = null;
            lock (_lock)
            {
                found = TryFind(libName, out var libPath);
                if (found)
                {
                    var handle = Dlfcn.dlopen(libPath, 0);
                    //holding onto the error here lets us log the exact reason why the lib could not be loaded
                    //It could happen in cases where the library is missing a dependency
                    var err = Dlfcn.dlerror();
                    if (handle == IntPtr.Zero && err != null)
                    {
                        e = new Exception(err);
                    }

                    // if loading the library is returning null, it didn't load
                    loaded = handle != IntPtr.Zero;
                }

                // When the file is missing, libPath is null and the message shows empty quotes; e
                // stays null unless dlopen reported an error text.
                if (!found || !loaded)
                {
                    var message = $"unable to load '{libName}' from '{libPath}' which {(found ? "exists" : "does not exit")}";

                    if (throwWhenNotExists)
                    {
                        throw new DllNotFoundException(message, e);
                    }

                    App.Logger.Fatal(e, message);
                }

                return found & loaded;
            }
        }

        private static bool TryFind(string libName, [CanBeNull] out string libPath)
        {
            // Example: "foo" becomes "foo.dylib" and then "libfoo.dylib", while "libfoo.dylib" is
            // left unchanged.
            if (!libName.EndsWith(".dylib"))
            {
                libName += ".dylib";
            }

            if (!libName.StartsWith("lib"))
            {
                libName = $"lib{libName}";
            }

            // check MonoBundle/{libName}
            libPath = GetSearchPaths()
                .Select(d => Path.Combine(d, libName))
                .FirstOrDefault(File.Exists);

            return libPath != null;
        }

        private static IEnumerable<string> GetSearchPaths()
        {
            var root = NSBundle.MainBundle.BundlePath;
            var contents = Path.Combine(root, "Contents");
            var monoBundle = Path.Combine(contents, "MonoBundle");

            yield return monoBundle;
        }
    }
}
