/*
 * Guards against crash loops by keeping a "ticks:count" record of recent crashes in a file.
 * IncrementCrashFrequencyCounter is called per crash: it adds one to the stored count, or restarts
 * at 1 when the file is missing, unreadable or older than the crash window.
 * KillThisInstanceIfCrashedTooFrequently reads the same file at startup and ends the process once
 * the count reaches 10 within the window. The file access and kill methods are virtual, so they
 * can be overridden.
 */
using System;
using System.Diagnostics;
using System.IO;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Infrastructure
{
    public class CrashFrequencyHelper
    {
        /// <summary>
        /// Shared instance; all instances use the same file from Constants.CrashFrequencyPath.
        /// </summary>
        public static CrashFrequencyHelper Instance { get; } = new CrashFrequencyHelper();
        static string CrashPath => Constants.CrashFrequencyPath;
        public virtual void Kill()
        {
            Process.GetCurrentProcess().Kill();
        }

        public virtual string GetContents()
        {
            if (!File.Exists(CrashPath))
            {
                return string.Empty;
            }
            return File.ReadAllText(CrashPath) ?? string.Empty;
        }

        public virtual void SetContents(DateTimeOffset dateUtc, int count)
        {
            // Stored as UTC ticks then the count, which is the two-part format both readers split
            // on ':'.
            File.WriteAllText(CrashPath, $"{dateUtc.Ticks}:{count}");
        }

        public virtual void DeleteContents()
        {
            try
            {
                if (File.Exists(CrashPath))
                {
                    File.Delete(CrashPath);
                }
            }
            catch (Exception ex) when (ex.IsFilePermissionOrIOException())
            {
                // Don't care if this happens. Eventually the system may come out of this state..
            }
        }

        public void KillThisInstanceIfCrashedTooFrequently(Action onKill = null)
        {
            onKill = onKill ?? (() => { });
            // This is the equivalent of yelling at your kid to stay in the kitchen, because they keep going back into the living room and putting their hand on a hot stove plate
            var content = GetContents();
            // No record means no recent crashes, so startup continues.
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }
            var parts = content.Split(':');
            bool invalidData = false;
            if (parts.Length != 2)
            {
                DeleteContents();
                content = string.Empty;
            }

            DateTimeOffset crashDate = DateTimeOffset.UtcNow;
            if (parts.Length == 2)
            {
                var ticks = parts[0];
                var counter = parts[1];

                long longTicks = 0;
                if (!long.TryParse(ticks, out longTicks))
                {
                    DeleteContents();
                    content = string.Empty;
                }

                // If the ticks failed to parse, longTicks is 0, which gives a date so old that the
                // window check below clears the record rather than killing.
                crashDate = new DateTimeOffset(longTicks, TimeSpan.Zero);

                int intCount = 0;
                // An unparsable count leaves intCount at 0, so it can't trigger a kill.
                if (!int.TryParse(counter, out intCount))
                {
                    DeleteContents();
                    content = string.Empty;
                }

                if (intCount >= 10)
                {
                    invalidData = true;
                }

                // An old record is discarded even if its count reached the limit; for example
                // "ticks:12" from before the window deletes the file and returns without killing.
                if (DateTimeOffset.UtcNow - crashDate > Constants.CrashFrequencyMaxCrashesWindow)
                {
                    invalidData = false;
                    DeleteContents();
                }
            }

            if (invalidData)
            {
                // onKill runs before Kill so the caller can react before the process ends.
                onKill();
                Kill();
            }
        }

        public int IncrementCrashFrequencyCounter()
        {
            var content = GetContents();
            var crashDate = DateTimeOffset.UtcNow;
            var counter = 0;
            if (!string.IsNullOrWhiteSpace(content))
            {
                var parts = content.Split(':');
                if (parts.Length != 2)
                {
                    DeleteContents();
                    content = string.Empty;
                }

                if (parts.Length == 2)
                {
                    var ticks = parts[0];
                    var countString = parts[1];

                    long longTicks = 0;
                    if (!long.TryParse(ticks, out longTicks))
                    {
                        DeleteContents();
                        content = string.Empty;
                    }

                    crashDate = new DateTimeOffset(longTicks, TimeSpan.Zero);

                    counter = 0;
                    if (!int.TryParse(countString, out counter))
                    {
                        DeleteContents();
                        content = string.Empty;
                    }

                    // The stored date is kept across increments, so the window is measured from
                    // the first crash in a series, not from the latest one.
                    if (DateTimeOffset.UtcNow - crashDate > Constants.CrashFrequencyMaxCrashesWindow)
                    {
                        content = string.Empty;
                    }
                }
            }
            // There was an error with the parsing of this file so the entire thing is now null. We'll just reset everything here...
            if (string.IsNullOrWhiteSpace(content))
            {
                crashDate = DateTimeOffset.UtcNow;
                counter = 0;
            }

            // For example, an empty file writes "now:1", and a valid in-window "ticks:4" writes
            // "ticks:5" and returns 5.
            counter++;
            SetContents(crashDate, counter);
            return counter;
        }
    }
}
