/*
 * Immutable record of a log file's path, timestamp and sequence number; the constructor rejects a
 * null path, and FileName is computed from Path on each access.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using NullGuard;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    [ExcludeFromCodeCoverage]
    public class RollingLogFile
    {
        public RollingLogFile(
            [AllowNull] string path,
            DateTimeOffset timestamp,
            int sequenceNumber)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            Path = path;
            Timestamp = timestamp;
            SequenceNumber = sequenceNumber;
        }

        public string Path { get; }

        /// <summary>
        /// System.IO.Path is fully qualified because the Path property hides the class name inside
        /// this type.
        /// </summary>
        public string FileName => System.IO.Path.GetFileName(Path);

        public DateTimeOffset Timestamp { get; }

        public int SequenceNumber { get; }
    }
}
