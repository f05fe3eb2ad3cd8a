using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.Diagnostics.Spectator.Shared;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// A rolling file sink whose closed files are handed, oldest first, to an uploader, which
    /// deletes each file it delivered. Files that fail stay for the next pass.
    /// </summary>
    public abstract class UploadingRollingFileSink<T> : RollingFileSink<T> where T : LogEvent
    {
        private readonly TemplatedPathRoller _roller;
        private readonly DetUploader _uploader;
        private IDisposable _timerSubscription;

        protected UploadingRollingFileSink(string pathFormat, ITextFormatter textFormatter, long fileSizeLimitBytes,
            int retainedFileCountLimit, DetUploader uploader)
            : base(pathFormat, textFormatter, fileSizeLimitBytes, retainedFileCountLimit)
        {
            _roller = new TemplatedPathRoller(pathFormat);
            _uploader = uploader ?? throw new ArgumentNullException(nameof(uploader));
        }

        /// <summary>
        /// Sends the files every intervalInSeconds() seconds, the setting being read on each tick.
        /// </summary>
        protected void SendEvery(TickTockTimer timer, Func<int> intervalInSeconds)
        {
            _timerSubscription = timer.TickEvery(() => TimeSpan.FromSeconds(intervalInSeconds()), tick =>
                SendLogsForProcessing().ContinueWith(t => SelfLog.WriteLine("Sending {0} failed: {1}", GetType().Name, t.Exception),
                    TaskContinuationOptions.OnlyOnFaulted));
        }

        public override async Task<bool> ProcessFilesAsync(IEnumerable<string> potentialMatches)
        {
            if (potentialMatches == null) throw new ArgumentNullException(nameof(potentialMatches));

            var allUploaded = true;
            var files = _roller.SelectMatches(potentialMatches).OrderBy(f => f.Timestamp).ThenBy(f => f.SequenceNumber);
            foreach (var file in files)
            {
                var result = await _uploader.Upload(new FileInfo(file.Path)).ConfigureAwait(false);
                allUploaded &= result.Success;
            }

            return allUploaded;
        }

        public override void Dispose()
        {
            _timerSubscription?.Dispose();
            base.Dispose();
        }
    }
}
