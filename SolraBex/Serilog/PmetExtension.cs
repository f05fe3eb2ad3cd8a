/*
 * Adds a Serilog WriteTo extension that attaches a PmetSink built from the path, the file limits,
 * a KindleLogFormat10Uploader, the timer and the app settings, at a fixed Information minimum
 * level. The arguments go straight to the sink's constructor, with the limits placed before the
 * uploader.
 */
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.Diagnostics.Spectator.Shared;
using Serilog.Configuration;
using Serilog.Events;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public static class PmetExtension
    {
        public static LoggerConfiguration Pmet(
            this LoggerSinkConfiguration loggerConfiguration,
            KindleLogFormat10Uploader pmetUploader,
            string path,
            TickTockTimer timer,
            IAppSettings appSettings,
            long fileSizeLimit = 5 * 1024 * 1024,
            int retainedFileCountLimit = 5)
        {
            if(loggerConfiguration == null)
            {
                throw new ArgumentNullException("loggerConfiguration", "[NullGuard] loggerConfiguration is null.");
            }

            if(pmetUploader == null)
            {
                throw new ArgumentNullException("pmetUploader", "[NullGuard] pmetUploader is null.");
            }

            if(path == null)
            {
                throw new ArgumentNullException("path", "[NullGuard] path is null.");
            }

            if(timer == null)
            {
                throw new ArgumentNullException("timer", "[NullGuard] timer is null.");
            }

            if(appSettings == null)
            {
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }

            // Information is hard-coded, so Verbose and Debug events are filtered out before the
            // sink. The call throws if Sink returns null.
            return loggerConfiguration.Sink(new PmetSink(path, fileSizeLimit, retainedFileCountLimit, pmetUploader, timer, appSettings), LogEventLevel.Information) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Serilog.LoggerConfiguration Serilog.PmetExtension::Pmet(Serilog.Configuration.LoggerSinkConfiguration,Amazon.Diagnostics.Spectator.Shared.KindleLogFormat10Uploader,System.String,Amazon.CloudDrive.TickTockTimer,Amazon.CloudDrive.IAppSettings,System.Int64,System.Int32)' is null.");
        }
    }
}
