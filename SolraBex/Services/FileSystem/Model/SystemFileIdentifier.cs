/*
 * Identifies a file by a device part and a file part, written as one string joined by an
 * underscore. TryParse splits such a string back into its two parts, and ToString rebuilds and
 * caches it. Equals and GetHashCode let instances serve as keys in hashed collections.
 */
using System;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FileSystem.Model
{
    public sealed class SystemFileIdentifier
    {
        private const int PrimeNumber = 8191;

        private const char Separator = '_';

        private string _systemFileIdentifier;

        [CanBeNull]
        public string DeviceIdentifier { get; }

        [CanBeNull]
        public string FileIdentifier { get; }

        public SystemFileIdentifier(string deviceIdentifier, string fileIdentifier)
        {
            if (deviceIdentifier == null)
            {
                throw new ArgumentNullException("deviceIdentifier", "[NullGuard] deviceIdentifier is null.");
            }
            if (fileIdentifier == null)
            {
                throw new ArgumentNullException("fileIdentifier", "[NullGuard] fileIdentifier is null.");
            }
            DeviceIdentifier = deviceIdentifier;
            FileIdentifier = fileIdentifier;
        }

        public static bool TryParse([CanBeNull] string fileIdString, out SystemFileIdentifier systemFileIdentifier)
        {
            // The out value is never null: on failure it holds an identifier with two empty parts,
            // which Equals never matches against another instance.
            systemFileIdentifier = new SystemFileIdentifier(string.Empty, string.Empty);
            if (fileIdString == null)
            {
                return false;
            }
            string[] array = fileIdString.Split('_');
            // Exactly one underscore is accepted: "dev_file" parses, while "dev" or "dev_a_b"
            // fails, so a part containing an underscore cannot round-trip through ToString and
            // TryParse.
            if (array.Length != 2)
            {
                App.Logger.Error("Failed to parse fileId. Either DeviceIdentifier or FileIdentifier is missing");
                return false;
            }
            systemFileIdentifier = new SystemFileIdentifier(array[0], array[1]);
            return true;
        }

        public override string ToString()
        {
            string systemFileIdentifier = _systemFileIdentifier;
            if (systemFileIdentifier == null)
            {
                // Built once and cached; this stays valid because both parts are get-only.
                systemFileIdentifier = (_systemFileIdentifier = $"{DeviceIdentifier}{'_'}{FileIdentifier}");
            }
            return systemFileIdentifier ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FileSystem.Model.SystemFileIdentifier::ToString()' is null.");
        }

        public override bool Equals([CanBeNull] object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is SystemFileIdentifier otherSystemFileIdentifier && Equals(otherSystemFileIdentifier);
        }

        private bool Equals(SystemFileIdentifier otherSystemFileIdentifier)
        {
            // File parts are compared only after both device parts are non-empty and equal and
            // both file parts are non-empty, so an identifier with an empty part equals only
            // itself by reference.
            if (!string.IsNullOrEmpty(DeviceIdentifier) && !string.IsNullOrEmpty(otherSystemFileIdentifier.DeviceIdentifier) && DeviceIdentifier == otherSystemFileIdentifier.DeviceIdentifier && !string.IsNullOrEmpty(FileIdentifier) && !string.IsNullOrEmpty(otherSystemFileIdentifier.FileIdentifier))
            {
                return FileIdentifier == otherSystemFileIdentifier.FileIdentifier;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int deviceIdentifier = DeviceIdentifier?.GetHashCode() ?? 0;
            // For example, a device hash of 1 and a file hash of 2 give (8191 * 1) ^ 2 = 8189; a
            // null file part makes the whole expression null, and the result becomes 0.
            return ((PrimeNumber * deviceIdentifier) ^ FileIdentifier?.GetHashCode()).GetValueOrDefault();
        }
    }
}
