/*
 * Adds a Serilog WriteTo extension that builds an AmazonLogSink writing rolling files at
 * pathFormat through the given uploader. Each event is formatted with AmazonTextFormatter and
 * outputTemplate. The caller's registerSink callback receives the new sink before it is attached,
 * and the sink then joins the configuration at restrictedToMinimumLevel.
 */
using System;
using Serilog.Configuration;
using Amazon.Diagnostics.Spectator.Shared;
using Amazon.Diagnostics.Spectator.Shared.Sinks;
using Serilog.Events;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Serilog.Formatting;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public static class AmazonLogExtension
    {
        // Default output template for message logging.
        private const string DefaultOutputTemplate = "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}";

        // File size limit is default to 10 MBs.
        private const long DefaultFileSizeLimitBytes = 1024 * 1024 * 10;

        // 10 rolling list of log files.
        private const int DefaultRetainedFileCountLimit = 10;

        /// <summary>
        /// restrictedToMinimumLevel defaults to Serilog's lowest level, so every event reaches the
        /// sink unless a caller raises it. formatProvider may stay null.
        /// </summary>
        public static LoggerConfiguration AmazonLog(
            this LoggerSinkConfiguration sinkConfiguration,
            LogUploader logUploader,
            string pathFormat,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum,
            string outputTemplate = DefaultOutputTemplate,
            IFormatProvider formatProvider = null,
            long fileSizeLimitBytes = DefaultFileSizeLimitBytes,
            int retainedFileCountLimit = DefaultRetainedFileCountLimit,
            Action<AmazonLogSink> registerSink = null)
        {
            if(sinkConfiguration == null)
            {
                throw new ArgumentNullException("sinkConfiguration", "[NullGuard] sinkConfiguration is null.");
            }

            if(logUploader == null)
            {
                throw new ArgumentNullException("logUploader", "[NullGuard] logUploader is null.");
            }

            if(pathFormat == null)
            {
                throw new ArgumentNullException("pathFormat", "[NullGuard] pathFormat is null.");
            }

            if(outputTemplate == null)
            {
                throw new ArgumentNullException("outputTemplate", "[NullGuard] outputTemplate is null.");
            }

            if(registerSink == null)
            {
                // An empty callback lets registerSink be invoked unconditionally below.
                registerSink = (AmazonLogSink s) => { };
            }

            var formatter = new AmazonTextFormatter(outputTemplate, formatProvider);
            var sink = new AmazonLogSink(pathFormat, logUploader, formatter, fileSizeLimitBytes, retainedFileCountLimit);

            // Runs before the sink is added to the configuration, giving the caller a reference to
            // it.
            registerSink.Invoke(sink);

            // Sink returns the LoggerConfiguration, so further WriteTo calls can chain.
            return sinkConfiguration.Sink(sink, restrictedToMinimumLevel) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Serilog.LoggerConfiguration Serilog.AmazonLogExtension::AmazonLog(Serilog.Configuration.LoggerSinkConfiguration,Amazon.Diagnostics.Spectator.Shared.LogUploader,System.String,Serilog.Events.LogEventLevel,System.String,System.IFormatProvider,System.Int64,System.Int32,System.Action`1<Amazon.CloudDrive.Diagnostics.Sinks.AmazonLogSink>)' is null.");
        }
    }
}
