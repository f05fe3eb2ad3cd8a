using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    ///     Extensions to <see cref="System.IO.Path" /> class.
    /// </summary>
    public static class PathEx
    {
        /// <summary>
        ///     <see cref="string" /> value used to replace invalid characters.
        /// </summary>
        public const string ReplacementCharacter = "_";

        /// <summary>
        ///     Characters that are used by CloudDrive to prevent creation of a file with the given name.
        /// </summary>
        private static readonly char[] MacInvalidFileNameChars =
        {
            '\u0000',
            '\u0001',
            '\u0002',
            '\u0003',
            '\u0004',
            '\u0005',
            '\u0006',
            '\u0007',
            '\u0008',
            '\u0009',
            '\u000a',
            '\u000b',
            '\u000c',
            '\u000d',
            '\u000e',
            '\u000f',
            '\u0010',
            '\u0011',
            '\u0012',
            '\u0013',
            '\u0014',
            '\u0015',
            '\u0016',
            '\u0017',
            '\u0018',
            '\u0019',
            '\u001a',
            '\u001b',
            '\u001c',
            '\u001d',
            '\u001e',
            '\u001f',
            '\u002f'
        };

        /// <summary>
        ///     Characters that are used by CloudDrive to prevent creation of a cloud file/folder with the given name on macOS.
        /// </summary>
        private static readonly char[] MacInvalidCloudNameChars =
        {
            '\u002f'
        };

        /// <summary>
        ///     Complete restricted names on CloudDrive.
        /// </summary>
        /// <remarks>
        ///     Such names will be invalid by themselves regardless of any extension.
        /// </remarks>
        private static readonly string[] MacRestrictedFileNames = new string[]
        {
        };

        /// <summary>
        ///     Characters that are used by CloudDrive to prevent creation of a file with the given name.
        /// </summary>
        public static readonly char[] InvalidFileNameChars = MacInvalidFileNameChars;

        /// <summary>
        ///     Characters that are used by CloudDrive to prevent creation of a cloud file/folder with the given name.
        /// </summary>
        public static readonly char[] InvalidCloudNameChars = MacInvalidCloudNameChars;

        /// <summary>
        ///     Complete restricted names on CloudDrive.
        /// </summary>
        /// <remarks>
        ///     Such names will be invalid by themselves regardless of any extension.
        /// </remarks>
        public static readonly string[] RestrictedFileNames = MacRestrictedFileNames;

        /// <summary>
        ///     <see cref="System.IO.Path.DirectorySeparatorChar" /> as <see cref="string" />.
        /// </summary>
        public static readonly string DirectorySeparatorString = System.IO.Path.DirectorySeparatorChar.ToString();

        /// <summary>
        ///     Characters that are used to separate path components.
        /// </summary>
        public static readonly char[] PathSeparatorChars =
        {
            System.IO.Path.DirectorySeparatorChar,
            System.IO.Path.AltDirectorySeparatorChar
        };

        /// <summary>
        ///     <see cref="Regex" /> used to find invalid characters in a local file name.
        /// </summary>
        private static readonly Regex InvalidLocalCharacterRegex = CreateFindCharactersRegex(InvalidFileNameChars);

        /// <summary>
        ///     <see cref="Regex" /> used to find illegal names in a local file name.
        /// </summary>
        private static readonly Regex InvalidLocalNameRegex = CreateFindNameRegex(RestrictedFileNames);

        /// <summary>
        ///     <see cref="Regex" /> used to find whitespace characters.
        /// </summary>
        private static readonly Regex WhitespaceOnlyRegex = new Regex(@"\s", RegexOptions.Compiled);

        /// <summary>
        ///     <see cref="Regex" /> used to find invalid characters in a cloud file name.
        /// </summary>
        private static readonly Regex InvalidCloudCharacterRegex = CreateFindCharactersRegex(InvalidCloudNameChars);

        /// <summary>
        ///     Returns a sanitized file name that can be used on CloudDrive.
        /// </summary>
        /// <param name="fileName">File name to sanitize.</param>
        /// <returns>Sanitized file name.</returns>
        [NotNull]
        public static string GetCloudName([CanBeNull] string fileName)
        {
            // Null and empty names both map to the single replacement character, so the result is
            // never empty.
            if (string.IsNullOrEmpty(fileName))
            {
                return ReplacementCharacter;
            }

            // A name made only of whitespace has each whitespace character replaced one for one,
            // so three spaces become "___" and the length is kept.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return WhitespaceOnlyRegex.Replace(fileName, ReplacementCharacter) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::GetCloudName(System.String)' is null.");
            }

            // Only the cloud-invalid characters are replaced here, so control characters pass
            // through unchanged, unlike in GetLocalName.
            string sanitizedFileName = fileName;

            // We must sanitize the file name in such a way as to prevent any validator from triggering
            sanitizedFileName = InvalidCloudCharacterRegex.Replace(sanitizedFileName, ReplacementCharacter);

            return sanitizedFileName ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::GetCloudName(System.String)' is null.");
        }

        /// <summary>
        ///     Returns a sanitized file name that can be used on the local machine.
        /// </summary>
        /// <param name="fileName">File name to sanitize.</param>
        /// <returns>Sanitized file name.</returns>
        [NotNull]
        public static string GetLocalName([CanBeNull] string fileName)
        {
            // Null and empty names both map to the single replacement character, so the result is
            // never empty.
            if (string.IsNullOrEmpty(fileName))
            {
                return ReplacementCharacter;
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                return WhitespaceOnlyRegex.Replace(fileName, ReplacementCharacter) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::GetLocalName(System.String)' is null.");
            }

            string sanitizedFileName = fileName;

            // We must sanitize the file name in such a way as to prevent any validator from triggering
            sanitizedFileName = InvalidLocalCharacterRegex.Replace(sanitizedFileName, ReplacementCharacter);

            // Illegal names are not validated on macOS
            if (RestrictedFileNames.Length != 0)
            {
                // The extension group is kept, so a restricted stem followed by ".txt" becomes
                // "_.txt".
                sanitizedFileName = InvalidLocalNameRegex.Replace(sanitizedFileName, m => ReplacementCharacter + m.Groups["ext"]);
            }

            return sanitizedFileName ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::GetLocalName(System.String)' is null.");
        }

        /// <summary>
        ///     Gets the parent path of a file or folder.
        /// </summary>
        /// <param name="path">Path to find parent folder of.</param>
        [CanBeNull]
        public static string GetParentPath([CanBeNull] string path)
        {
            return GetParentPathLong(path);
        }

        /// <summary>
        /// A null or empty path gives null, and so does a path that is no longer than its root,
        /// such as "/" or "C:\".
        /// </summary>
        [CanBeNull]
        public static string GetParentPathLong([CanBeNull] this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // The root length is measured on the raw path, before the trailing separator is
            // trimmed.
            int rootLength = GetRootLength(path);

            // Normalize the path
            string normalizedPath = NormalizePathWithoutTrailingSlash(path);

            int pathStringLength = normalizedPath.Length;

            // We don't want to cut off "C:\file.txt:"
            if (pathStringLength > rootLength)
            {
                // The walk goes back from the end and stops at a separator or at the root
                // boundary, so the root itself is never cut off. For "/a/b" it stops at index 2
                // and the parent is "/a".
                int i;
                char ch;
                do
                {
                    if (pathStringLength <= rootLength)
                    {
                        break;
                    }
                    ch = normalizedPath[i = pathStringLength - 1];
                    pathStringLength = i;
                } while (!IsDirectorySeparator(ch));

                // Normalize the parent path one more time as a defensive measure
                string parentPath = normalizedPath.Substring(0, pathStringLength);
                // For "/a" the loop stops with a length of 1, so the substring is "/", and
                // normalizing leaves "/" as it is because the lone separator is kept.
                return NormalizePathWithoutTrailingSlash(parentPath);
            }

            return null;
        }

        /// <summary>
        /// A path starting with two separators is read as a UNC root: the counter lets one inner
        /// separator pass, so for "//server/share/x" the root is "//server/share". A drive form
        /// like "C:" or "C:\" gives 2 or 3.
        /// </summary>
        private static int GetRootLength(string path)
        {
            int rootLength = 0;
            int pathLength = path.Length;
            if (pathLength >= 1 && IsDirectorySeparator(path[0]))
            {
                rootLength = 1;
                if (pathLength >= 2 && IsDirectorySeparator(path[1]))
                {
                    rootLength = 2;
                    int num = 2;
                    while (rootLength < pathLength && (!IsDirectorySeparator(path[rootLength]) || --num > 0))
                    {
                        rootLength++;
                    }
                }
            }
            else if (pathLength >= 2 && path[1] == System.IO.Path.VolumeSeparatorChar)
            {
                rootLength = 2;
                if (pathLength >= 3 && IsDirectorySeparator(path[2]))
                {
                    rootLength++;
                }
            }
            return rootLength;
        }

        private static bool IsDirectorySeparator(char c)
        {
            return c == System.IO.Path.DirectorySeparatorChar || c == System.IO.Path.AltDirectorySeparatorChar;
        }

        /// <summary>
        ///     Determine whether the <paramref name="path1"/> refers to the same folder or file as
        ///     the <paramref name="path2"/>.
        /// </summary>
        /// <param name="path1">Path of a file or folder to evaluate.</param>
        /// <param name="path2">Path of a file or folder to evaluate.</param>
        /// <returns>True if the paths refer to the same file/folder.</returns>
        public static bool IsSamePath(string path1, string path2)
        {
            if (path1 == null)
            {
                throw new ArgumentNullException(nameof(path1));
            }

            if (path2 == null)
            {
                throw new ArgumentNullException(nameof(path2));
            }

            // The comparison is ordinal, so case differences count. Adding a trailing separator to
            // both sides makes "/a" equal to "/a/".
            return string.Equals(NormalizePathWithTrailingSlash(path1),
                NormalizePathWithTrailingSlash(path2),
                StringComparison.Ordinal);
        }

        /// <summary>
        ///     Returns a normalized path with a trailing slash.
        /// </summary>
        /// <param name="path">Path to normalize.</param>
        /// <returns>Normalized path.</returns>
        public static string NormalizePathWithTrailingSlash(this string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Only DirectorySeparatorChar is checked, so a trailing alternate separator still gets
            // another separator appended.
            if (path.EndsWith(DirectorySeparatorString, StringComparison.InvariantCulture))
            {
                return path ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::NormalizePathWithTrailingSlash(System.String)' is null.");
            }

            return path + DirectorySeparatorString ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::NormalizePathWithTrailingSlash(System.String)' is null.");
        }

        /// <summary>
        ///     Returns a normalized path without a trailing slash.
        /// </summary>
        /// <param name="path">Path to normalize.</param>
        /// <returns>Normalized path.</returns>
        public static string NormalizePathWithoutTrailingSlash(this string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The lone root separator is returned as it is, so it never becomes an empty string.
            if (path == DirectorySeparatorString)
            {
                return path ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::NormalizePathWithoutTrailingSlash(System.String)' is null.");
            }

            if (!path.EndsWith(DirectorySeparatorString, StringComparison.InvariantCulture))
            {
                return path ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::NormalizePathWithoutTrailingSlash(System.String)' is null.");
            }

            // Only one trailing separator is removed, so "/a//" becomes "/a/".
            return path.Substring(0, path.Length - 1) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Helpers.PathEx::NormalizePathWithoutTrailingSlash(System.String)' is null.");
        }

        /// <summary>
        ///     Creates a <see cref="Regex" /> used to find invalid characters.
        /// </summary>
        /// <param name="charsToFind">Characters to find.</param>
        private static Regex CreateFindCharactersRegex(char[] charsToFind)
        {
            // The characters are escaped and placed in a character class, so each match is exactly
            // one character.
            string escaped = Regex.Escape(new string(charsToFind));
            return new Regex($"([{escaped}])", RegexOptions.Compiled);
        }

        /// <summary>
        ///     Creates a <see cref="Regex" /> used to find invalid names.
        /// </summary>
        /// <param name="namesToFind">Names to find.</param>
        private static Regex CreateFindNameRegex(string[] namesToFind)
        {
            // Alternate list of invalid names (relies upon greedy matching)
            string alt = string.Join("|", namesToFind);
            // The pattern is anchored at both ends, so only the whole name matches, with an
            // optional extension from the first dot on. An empty list would give an empty
            // alternation that matches an empty stem, which is why GetLocalName skips this step
            // when the list is empty.
            return new Regex($@"^(?<invalid>{alt})(?<ext>\..*)?$", RegexOptions.Compiled);
        }

        [NotNull]
        public static string GetTempFilePath()
        {
            return Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.tmp");
        }

        [NotNull]
        public static string JoinPathSegmentsBySeparator([NotNull] string[] segments)
        {
            if (segments == null)
            {
                throw new ArgumentNullException(nameof(segments));
            }
            // The segments are joined with VolumeSeparatorChar, not with the directory separator.
            return string.Join(System.IO.Path.VolumeSeparatorChar.ToString(), segments);
        }

        /// <summary>
        ///     Returns boolean indicating if the given <paramref name="childPath" /> is the child
        ///     of the given <paramref name="parentPath" />.
        /// </summary>
        /// <param name="childPath">Path to check if it's a child path.</param>
        /// <param name="parentPath">Possible parent path.</param>
        /// <returns>True if the path is a child, else false.</returns>
        public static bool IsPathChildOf([CanBeNull] this string childPath, [CanBeNull] string parentPath)
        {
            if (childPath == null || parentPath == null)
            {
                return false;
            }

            // Both paths get a trailing separator first, so "/ab" is not counted as a child of
            // "/a". Equal paths count as a child here.
            childPath = NormalizePathWithTrailingSlash(childPath);
            parentPath = NormalizePathWithTrailingSlash(parentPath);

            return childPath.StartsWith(parentPath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns if the two folders overlap
        /// </summary>
        /// <param name="folder1">folder 1</param>
        /// <param name="folder2">folder 2</param>
        /// <returns></returns>
        public static bool IsOverlappingFolder(string folder1, string folder2)
        {
            if (folder1 == null)
            {
                throw new ArgumentNullException(nameof(folder1));
            }

            if (folder2 == null)
            {
                throw new ArgumentNullException(nameof(folder2));
            }

            return IsSamePath(folder1, folder2) ||
                   IsPathChildOf(folder1, folder2) ||
                   IsPathChildOf(folder2, folder1);
        }

        [CanBeNull]
        public static string GetFileName(this string fullPath)
        {
            if (fullPath == null)
            {
                throw new ArgumentNullException(nameof(fullPath));
            }
            string name = null;
            // A bare root of up to three characters, such as "C:\", is returned whole as its own
            // name.
            if (fullPath.Length <= 3 && Path.GetPathRoot(fullPath) == fullPath)
            {
                name = fullPath;
            }

            if (name == null)
            {
                // Trailing separators are trimmed first, so "/a/b/" yields "b". A path made only
                // of separators or whitespace gives null.
                string value = fullPath.TrimEnd(PathSeparatorChars);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    int stringLength = value.Length;
                    int num = stringLength;
                    while (--num >= 0)
                    {
                        char ch = value[num];
                        // The volume separator also ends the name, so "C:file" yields "file".
                        if (ch == System.IO.Path.DirectorySeparatorChar ||
                            ch == System.IO.Path.AltDirectorySeparatorChar ||
                            ch == System.IO.Path.VolumeSeparatorChar)
                        {
                            return value.Substring(num + 1, stringLength - num - 1);
                        }
                    }
                    return value;
                }
            }

            return name;
        }

        [CanBeNull]
        public static string GetExtension(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            int length = path.Length;
            int num = length;
            while (--num >= 0)
            {
                char ch = path[num];
                if (ch == '.')
                {
                    // A dot in the last position gives an empty extension. When a dot is found,
                    // the extension includes it, as in ".jpg".
                    if (num != length - 1)
                    {
                        return path.Substring(num, length - num);
                    }
                    return string.Empty;
                }
                // The search stops at the first separator, so a dot in a directory name is never
                // taken as the extension.
                if (ch == System.IO.Path.DirectorySeparatorChar ||
                    ch == System.IO.Path.AltDirectorySeparatorChar ||
                    ch == System.IO.Path.VolumeSeparatorChar)
                {
                    break;
                }
            }
            return string.Empty;
        }

        public static string[] SplitComponents(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            // Empty entries are dropped, so doubled, leading and trailing separators do not
            // produce empty components.
            return path.Split(PathSeparatorChars, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string ObfuscatePath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            // Each component becomes at most the first 8 characters of its hash, so the depth of
            // the path stays visible while the names do not.
            var hashedComponents = SplitComponents(path)
                .Select(c => c.ToHashString())
                .Select(s => s.Substring(0, Math.Min(s.Length, 8)));
            return Path.Combine(hashedComponents.ToArray());
        }
    }
}
