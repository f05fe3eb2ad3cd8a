/*
 * Names metric batch files and reads their creation time and sequence back from existing names. A
 * name joins the prefix, the UTC creation time to the millisecond and a zero-padded sequence with
 * '-', and Parse splits on '-' to recover exactly those three parts. GetLatestOrNew scans the
 * directory, drops names that don't parse and picks the newest, and Next gives the name that
 * follows it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Amazon.Client.Metrics;

namespace Serilog.Sinks.RollingFileAlternate.Sinks.SizeRollingFileSink {
    /// <summary>
    /// One batch file, named "metricBatch-{creation time, UTC}-{sequence}.log" so that names sort
    /// by age and Created can be read back from the name after a restart.
    /// </summary>
    internal class SizeLimitedLogFileInfo {
        /// <summary>
        /// Seventeen digits with no separator, so the time part never contains the '-' that Parse
        /// splits on.
        /// </summary>
        const string TimeFormat = "yyyyMMddHHmmssfff";

        SizeLimitedLogFileInfo(DateTimeOffset created, int sequence, string fileName = null) {
            Created = created;
            Sequence = sequence;
            // D4 pads the sequence to four digits, e.g. 7 becomes 0007, while larger values simply
            // grow longer. Parse passes the name it read, so a found file keeps its exact name.
            FileName = fileName ?? string.Format(CultureInfo.InvariantCulture, "{0}-{1}-{2:D4}.{3}",
                Constants.MetricBatchFileNamePrefix, created.UtcDateTime.ToString(TimeFormat, CultureInfo.InvariantCulture),
                sequence, Constants.MetricBatchFileNameExtension);
        }

        public string FileName { get; }
        public DateTimeOffset Created { get; }
        public int Sequence { get; }

        public SizeLimitedLogFileInfo Next() {
            // Takes the current time and the next sequence, so two files made in the same
            // millisecond still get different names.
            return new SizeLimitedLogFileInfo(DateTimeOffset.Now, Sequence + 1);
        }

        /// <summary>
        /// The newest batch file in the directory, or a new name created now when there is none.
        /// </summary>
        public static SizeLimitedLogFileInfo GetLatestOrNew(DateTimeOffset now, string logDirectory) {
            // Created decides first and Sequence breaks ties. When nothing parses, the fresh name
            // starts at sequence 0.
            return Directory.GetFiles(logDirectory, Constants.MetricBatchFilePattern)
                       .Select(path => Parse(Path.GetFileName(path)))
                       .Where(info => info != null)
                       .OrderByDescending(info => info.Created)
                       .ThenByDescending(info => info.Sequence)
                       .FirstOrDefault()
                   ?? new SizeLimitedLogFileInfo(now, 0);
        }

        static SizeLimitedLogFileInfo Parse(string fileName) {
            var parts = Path.GetFileNameWithoutExtension(fileName).Split('-');
            if (parts.Length != 3 || parts[0] != Constants.MetricBatchFileNamePrefix) {
                return null;
            }

            // AssumeUniversal with AdjustToUniversal reads the digits as UTC, the way they were
            // written. NumberStyles.None refuses signs and spaces, so only plain digits count as a
            // sequence.
            if (!DateTime.TryParseExact(parts[1], TimeFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var created)
                || !int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out var sequence)) {
                return null;
            }

            return new SizeLimitedLogFileInfo(new DateTimeOffset(created, TimeSpan.Zero), sequence, fileName);
        }
    }
}
