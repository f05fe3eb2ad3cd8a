using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// Names the files of a rolling log. "{Date}" in the file name marks where the time stamp
    /// goes; without it "-{Date}" is put before the extension. A name holds the local time to the
    /// millisecond and, after the first, a sequence number: "SolraBex-20240131235959123_001.log".
    /// </summary>
    public class TemplatedPathRoller
    {
        private const string DatePlaceholder = "{Date}";
        private const string TimeFormat = "yyyyMMddHHmmssfff";

        private readonly string _prefix;
        private readonly string _suffix;
        private readonly Regex _filePattern;

        public TemplatedPathRoller(string pathFormat)
        {
            if (pathFormat == null) throw new ArgumentNullException(nameof(pathFormat));

            var directory = Path.GetDirectoryName(pathFormat);
            LogFileDirectory = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);

            var fileName = Path.GetFileName(pathFormat);
            if (!fileName.Contains(DatePlaceholder))
            {
                fileName = Path.GetFileNameWithoutExtension(fileName) + "-" + DatePlaceholder + Path.GetExtension(fileName);
            }

            var index = fileName.IndexOf(DatePlaceholder, StringComparison.Ordinal);
            _prefix = fileName.Substring(0, index);
            _suffix = fileName.Substring(index + DatePlaceholder.Length);
            DirectorySearchPattern = _prefix + "*" + _suffix;
            _filePattern = new Regex("^" + Regex.Escape(_prefix) + @"(?<time>\d{17})(_(?<sequence>\d+))?" + Regex.Escape(_suffix) + "$");
        }

        public string LogFileDirectory { get; }

        public string DirectorySearchPattern { get; }

        public void GetLogFilePath(DateTimeOffset date, int? sequenceNumber, out string path)
        {
            var name = _prefix + date.ToLocalTime().ToString(TimeFormat, CultureInfo.InvariantCulture);
            if (sequenceNumber > 0)
            {
                name += "_" + sequenceNumber.Value.ToString("000", CultureInfo.InvariantCulture);
            }

            path = Path.Combine(LogFileDirectory, name + _suffix);
        }

        /// <summary>
        /// The paths whose file name this roller would have made, with the time and sequence read
        /// back from the name.
        /// </summary>
        public IEnumerable<RollingLogFile> SelectMatches(IEnumerable<string> filePaths)
        {
            if (filePaths == null) throw new ArgumentNullException(nameof(filePaths));

            foreach (var filePath in filePaths)
            {
                var match = _filePattern.Match(Path.GetFileName(filePath));
                if (!match.Success
                    || !DateTime.TryParseExact(match.Groups["time"].Value, TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var time))
                {
                    continue;
                }

                var sequence = match.Groups["sequence"].Success ? int.Parse(match.Groups["sequence"].Value, CultureInfo.InvariantCulture) : 0;
                yield return new RollingLogFile(filePath, new DateTimeOffset(time), sequence);
            }
        }
    }
}
