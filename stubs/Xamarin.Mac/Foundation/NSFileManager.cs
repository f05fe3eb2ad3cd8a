// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): the file manager,
// directory enumeration, standard folders under $HOME and processes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Foundation
{
    public delegate bool NSEnumerateErrorHandler(NSUrl url, NSError error);

    /// <summary>
    /// This stub's attributes carry only the type, size, device and inode numbers, whereas
    /// Xamarin.Mac's NSFileAttributes also reports dates, owner and POSIX permissions.
    /// </summary>
    public class NSFileAttributes
    {
        public NSFileType? Type { get; set; }
        public ulong? Size { get; set; }
        public ulong? SystemNumber { get; set; }
        public ulong? SystemFileNumber { get; set; }
    }

    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        public bool FileExists(string path) => File.Exists(path) || Directory.Exists(path);

        public bool FileExists(string path, ref bool isDirectory)
        {
            isDirectory = Directory.Exists(path);
            return isDirectory || File.Exists(path);
        }

        public NSFileAttributes GetAttributes(string path) => GetAttributes(path, out _);

        // Attributes of the item itself (a symbolic link is not followed).
        public NSFileAttributes GetAttributes(string path, out NSError error)
        {
            if (path == null || !FileInfoNative.TryStat(path, out FileInfoNative.Stat st))
            {
                error = Error(NSCocoaError.FileReadNoSuchFile, path);
                return null;
            }

            error = null;
            return new NSFileAttributes
            {
                Type = st.IsDirectory ? NSFileType.Directory : st.IsRegular ? NSFileType.Regular : st.IsSymlink ? NSFileType.SymbolicLink : NSFileType.Unknown,
                Size = (ulong)st.Size,
                SystemNumber = (ulong)st.Device,
                SystemFileNumber = (ulong)st.Inode,
            };
        }

        public string DisplayName(string path) => string.IsNullOrEmpty(path) ? path : Path.GetFileName(path.TrimEnd('/')) is string n && n.Length > 0 ? n : path;

        public bool IsDeletableFile(string path)
        {
            string parent = Path.GetDirectoryName(Path.GetFullPath(path).TrimEnd('/'));
            return parent != null && FileInfoNative.Access(parent, FileInfoNative.W_OK | FileInfoNative.X_OK);
        }

        // Fails when the destination exists, as on macOS.
        public bool Move(string srcPath, string dstPath, out NSError error)
        {
            return Run(srcPath, out error, () =>
            {
                if (FileInfoNative.TryStat(dstPath, out _))
                {
                    throw new IOException("exists", (int)NSCocoaError.FileWriteFileExists);
                }

                if (Directory.Exists(srcPath) && !FileInfoNative.IsSymlink(srcPath))
                {
                    Directory.Move(srcPath, dstPath);
                }
                else
                {
                    File.Move(srcPath, dstPath);
                }
            });
        }

        public bool Remove(string path, out NSError error)
        {
            return Run(path, out error, () =>
            {
                if (!FileInfoNative.TryStat(path, out FileInfoNative.Stat st))
                {
                    throw new FileNotFoundException(path);
                }

                if (st.IsDirectory)
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
            });
        }

        // Moves the item into ~/.Trash (with a numbered name when taken).
        public bool TrashItem(NSUrl url, out NSUrl resultingItemUrl, out NSError error)
        {
            string trash = Path.Combine(NSSearchPath.Home, ".Trash");
            string name = Path.GetFileNameWithoutExtension(url.Path), ext = Path.GetExtension(url.Path);
            string target = Path.Combine(trash, name + ext);
            for (int i = 2; FileInfoNative.TryStat(target, out _); i++)
            {
                target = Path.Combine(trash, name + " " + i + ext);
            }

            NSUrl result = null;
            bool ok = Run(url.Path, out error, () =>
            {
                if (!FileInfoNative.TryStat(url.Path, out _))
                {
                    throw new FileNotFoundException(url.Path);
                }

                Directory.CreateDirectory(trash);
                bool isDir = Directory.Exists(url.Path) && !FileInfoNative.IsSymlink(url.Path);
                if (isDir)
                {
                    Directory.Move(url.Path, target);
                }
                else
                {
                    File.Move(url.Path, target);
                }

                result = new NSUrl(target, isDir);
            });
            resultingItemUrl = result;
            return ok;
        }

        /// <summary>
        /// The keys argument is ignored here, while Foundation uses it to prefetch those resource
        /// values for each enumerated URL.
        /// </summary>
        public NSDirectoryEnumerator GetEnumerator(NSUrl url, NSString[] keys, NSDirectoryEnumerationOptions options, NSEnumerateErrorHandler handler) =>
            new NSDirectoryEnumerator(url, options, handler);

        static bool Run(string path, out NSError error, Action action)
        {
            try
            {
                action();
                error = null;
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                NSCocoaError code = e switch
                {
                    FileNotFoundException or DirectoryNotFoundException => NSCocoaError.FileNoSuchFile,
                    UnauthorizedAccessException => NSCocoaError.FileWriteNoPermission,
                    IOException io when io.HResult == (int)NSCocoaError.FileWriteFileExists => NSCocoaError.FileWriteFileExists,
                    _ => NSCocoaError.FileWriteUnknown,
                };
                error = Error(code, path, e.Message);
                return false;
            }
        }

        internal static NSError Error(NSCocoaError code, string path, string message = null)
        {
            var info = new NSMutableDictionary();
            if (path != null)
            {
                info[NSError.FilePathErrorKey] = new NSString(path);
            }

            if (message != null)
            {
                info[NSError.LocalizedDescriptionKey] = new NSString(message);
            }

            return new NSError(NSError.CocoaErrorDomain, (nint)(long)code, info);
        }
    }

    public class NSEnumerator : NSObject
    {
        public virtual NSObject NextObject() => null;
    }

    // Depth-first, each directory before its contents; symbolic links are not followed.
    public class NSDirectoryEnumerator : NSEnumerator
    {
        readonly NSDirectoryEnumerationOptions options;
        readonly NSEnumerateErrorHandler handler;
        readonly Stack<IEnumerator<string>> pending = new Stack<IEnumerator<string>>();
        NSUrl root;
        bool stopped;

        internal NSDirectoryEnumerator(NSUrl url, NSDirectoryEnumerationOptions options, NSEnumerateErrorHandler handler)
        {
            root = url;
            this.options = options;
            this.handler = handler;
        }

        public override NSObject NextObject()
        {
            if (root != null)
            {
                NSUrl start = root;
                root = null;
                if (!Open(start.Path, start))
                {
                    return null;
                }
            }

            while (!stopped && pending.Count > 0)
            {
                if (!pending.Peek().MoveNext())
                {
                    pending.Pop().Dispose();
                    continue;
                }

                string path = pending.Peek().Current;
                if (options.HasFlag(NSDirectoryEnumerationOptions.SkipsHiddenFiles) && FileInfoNative.IsHidden(path))
                {
                    continue;
                }

                FileInfoNative.TryStat(path, out FileInfoNative.Stat st);
                var url = new NSUrl(path, st.IsDirectory);
                bool descend = st.IsDirectory && !options.HasFlag(NSDirectoryEnumerationOptions.SkipsSubdirectoryDescendants)
                    && !(options.HasFlag(NSDirectoryEnumerationOptions.SkipsPackageDescendants)
                         && url.TryGetResource(NSUrl.IsPackageKey, out NSObject pkg) && ((NSNumber)pkg).BoolValue);
                if (descend)
                {
                    Open(path, url);
                }

                return url;
            }

            return null;
        }

        bool Open(string dir, NSUrl url)
        {
            try
            {
                // Entries are listed in ordinal name order in this stub, while Foundation promises
                // no particular order.
                pending.Push(Directory.EnumerateFileSystemEntries(dir).OrderBy(x => x, StringComparer.Ordinal).ToList().GetEnumerator());
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                NSCocoaError code = e is UnauthorizedAccessException ? NSCocoaError.FileReadNoPermission : NSCocoaError.FileReadNoSuchFile;
                if (handler == null || !handler(url, NSFileManager.Error(code, dir, e.Message)))
                {
                    stopped = true;
                }

                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            while (pending.Count > 0)
            {
                pending.Pop().Dispose();
            }

            base.Dispose(disposing);
        }
    }

    public static class NSSearchPath
    {
        internal static string Home => Environment.GetEnvironmentVariable("HOME") is string h && h.Length > 0 ? h : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        static readonly Dictionary<NSSearchPathDirectory, string> UserFolders = new Dictionary<NSSearchPathDirectory, string>
        {
            { NSSearchPathDirectory.ApplicationDirectory, "Applications" },
            { NSSearchPathDirectory.LibraryDirectory, "Library" },
            { NSSearchPathDirectory.UserDirectory, "" },
            { NSSearchPathDirectory.DocumentDirectory, "Documents" },
            { NSSearchPathDirectory.DesktopDirectory, "Desktop" },
            { NSSearchPathDirectory.CachesDirectory, "Library/Caches" },
            { NSSearchPathDirectory.ApplicationSupportDirectory, "Library/Application Support" },
            { NSSearchPathDirectory.DownloadsDirectory, "Downloads" },
            { NSSearchPathDirectory.MoviesDirectory, "Movies" },
            { NSSearchPathDirectory.MusicDirectory, "Music" },
            { NSSearchPathDirectory.PicturesDirectory, "Pictures" },
            { NSSearchPathDirectory.SharedPublicDirectory, "Public" },
            { NSSearchPathDirectory.TrashDirectory, ".Trash" },
        };

        // The user-domain folders under $HOME (whether or not they exist, as on macOS).
        public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde = true)
        {
            // Any domain other than the user domain, and any directory not in the table, gives an
            // empty array in this stub, unlike Foundation, which also returns local-domain paths
            // such as those under /Library.
            if (!domainMask.HasFlag(NSSearchPathDomain.User) || !UserFolders.TryGetValue(directory, out string sub))
            {
                return new string[0];
            }

            string home = expandTilde ? Home : "~";
            return new[] { sub.Length == 0 ? home : home + "/" + sub };
        }
    }

    public class NSFileHandle : NSObject
    {
        readonly NSPipe pipe;

        internal NSFileHandle(NSPipe pipe) { this.pipe = pipe; }

        // Everything the process wrote, once it has closed its end.
        public NSData ReadDataToEndOfFile() => NSData.FromArray(pipe.Output?.Result ?? new byte[0]);
    }

    public class NSPipe : NSObject
    {
        public NSPipe() { ReadHandle = new NSFileHandle(this); }

        public NSFileHandle ReadHandle { get; }
        internal Task<byte[]> Output { get; set; }
    }

    // Runs a program through System.Diagnostics.Process.
    public class NSTask : NSObject
    {
        Process process;

        public string LaunchPath { get; set; }
        public string[] Arguments { get; set; }
        public NSObject StandardOutput { get; set; }
        /// <summary>
        /// While the process is still running this gives 0, unlike NSTask, which raises an
        /// exception when the status is read before the task has exited.
        /// </summary>
        public int TerminationStatus => process != null && process.HasExited ? process.ExitCode : 0;

        public static NSTask LaunchFromPath(string path, string[] arguments)
        {
            var task = new NSTask { LaunchPath = path, Arguments = arguments };
            task.Launch();
            return task;
        }

        public void Launch()
        {
            // Only standard output can be redirected, and only to an NSPipe, so standard input and
            // standard error stay attached to the parent process.
            var info = new ProcessStartInfo(LaunchPath)
            {
                UseShellExecute = false,
                RedirectStandardOutput = StandardOutput is NSPipe,
            };
            foreach (string a in Arguments ?? new string[0])
            {
                info.ArgumentList.Add(a);
            }

            process = Process.Start(info);
            if (StandardOutput is NSPipe o)
            {
                o.Output = ReadAll(process.StandardOutput.BaseStream);
            }
        }

        static Task<byte[]> ReadAll(Stream s) => Task.Run(() =>
        {
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        });

        public void WaitUntilExit() => process?.WaitForExit();
    }

    // stat, access, flags and extended attributes of the Linux file system (through the native stand-in
    // and libc).
    internal static class FileInfoNative
    {
        public const int X_OK = 1, W_OK = 2, R_OK = 4;
        const uint UF_HIDDEN = 0x8000;

        public struct Stat
        {
            public long Device, Inode, Size, Mode;
            public double CreationTime, ModificationTime;
            public bool IsDirectory => (Mode & 0xf000) == 0x4000;
            public bool IsRegular => (Mode & 0xf000) == 0x8000;
            public bool IsSymlink => (Mode & 0xf000) == 0xa000;
        }

        [DllImport(ObjCRuntime.NativeStandIn.LibraryName)]
        static extern int macstandin_lstat(string path, long[] result);

        [DllImport(ObjCRuntime.NativeStandIn.LibraryName)]
        static extern uint macstandin_getflags(string path);

        [DllImport(ObjCRuntime.NativeStandIn.LibraryName, EntryPoint = "getxattr")]
        static extern long getxattr(string path, string name, byte[] value, ulong size, uint position, int options);

        [DllImport("libc", EntryPoint = "access")]
        static extern int access(string path, int mode);

        static FileInfoNative() => ObjCRuntime.NativeStandIn.Install(typeof(FileInfoNative).Assembly);

        public static bool TryStat(string path, out Stat st)
        {
            st = default;
            var r = new long[6];
            if (string.IsNullOrEmpty(path) || macstandin_lstat(path, r) != 0)
            {
                return false;
            }

            st = new Stat { Device = r[0], Inode = r[1], Size = r[2], Mode = r[3], CreationTime = r[4], ModificationTime = r[5] };
            try
            {
                var info = new FileInfo(path);
                st.CreationTime = (info.CreationTimeUtc - DateTime.UnixEpoch).TotalSeconds;
                st.ModificationTime = (info.LastWriteTimeUtc - DateTime.UnixEpoch).TotalSeconds;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }

            return true;
        }

        public static bool IsSymlink(string path) => TryStat(path, out Stat st) && st.IsSymlink;
        public static bool Access(string path, int mode) => access(path, mode) == 0;

        // A leading dot or the hidden flag (chflags UF_HIDDEN).
        public static bool IsHidden(string path) =>
            Path.GetFileName(path.TrimEnd('/')).StartsWith(".", StringComparison.Ordinal) || (macstandin_getflags(path) & UF_HIDDEN) != 0;

        public static bool IsExcludedFromBackup(string path) =>
            getxattr(path, "com.apple.metadata:com_apple_backup_excludeItem", null, 0, 0, 1) >= 0;

        // The mount point of the volume holding the path.
        public static string MountPoint(string path)
        {
            string full = Path.GetFullPath(path);
            return DriveInfo.GetDrives().Select(d => d.Name.TrimEnd('/'))
                .Where(m => m.Length == 0 || full == m || full.StartsWith(m + "/", StringComparison.Ordinal))
                .OrderByDescending(m => m.Length).FirstOrDefault() is string m2 && m2.Length > 0 ? m2 : "/";
        }
    }
}
