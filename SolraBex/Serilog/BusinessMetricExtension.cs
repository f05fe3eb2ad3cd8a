/*
 * Adds a Serilog WriteTo extension that attaches a BusinessMetricSink built from the output path,
 * the file size and count limits, the uploader, the timer and the app settings. All five reference
 * arguments are required. The sink is fixed at the Information minimum level, so Verbose and Debug
 * events never reach it. It has the same shape as the Pmet extension and differs only in the
 * uploader and sink types.
 */
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Serilog.Configuration;
using Serilog.Events;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public static class BusinessMetricExtension
    {
        public static LoggerConfiguration BusinessMetrics(
            this LoggerSinkConfiguration loggerConfiguration,
            BusinessMetricUploader businessMetricUploader,
            string path,
            TickTockTimer timer,
            IAppSettings appSettings,
            long fileSizeLimit = 5 * 1024 * 1024,
            int retainedFileCountLimit = 5)
        {
            if (loggerConfiguration == null)
            {
                throw new ArgumentNullException("loggerConfiguration", "[NullGuard] loggerConfiguration is null.");
            }

            if (businessMetricUploader == null)
            {
                throw new ArgumentNullException("businessMetricUploader", "[NullGuard] businessMetricUploader is null.");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path", "[NullGuard] path is null.");
            }

            if (timer == null)
            {
                throw new ArgumentNullException("timer", "[NullGuard] timer is null.");
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }

            // The level is not a parameter here, so callers cannot lower it.
            return loggerConfiguration.Sink(new BusinessMetricSink(path, fileSizeLimit, retainedFileCountLimit, businessMetricUploader, timer, appSettings), LogEventLevel.Information) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Serilog.LoggerConfiguration Serilog.BusinessMetricExtension::BusinessMetrics(Serilog.Configuration.LoggerSinkConfiguration,Amazon.CloudDrive.Diagnostics.BusinessMetricUploader,System.String,Amazon.CloudDrive.TickTockTimer,Amazon.CloudDrive.IAppSettings,System.Int64,System.Int32)' is null.");
        }
    }
}
