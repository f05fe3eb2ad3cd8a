/*
 * Adds a Serilog WriteTo extension that attaches a CrashReportSink for the given path. With no
 * level argument, Sink applies its default minimum, so events of every level are passed to it.
 */
using Amazon.Diagnostics.Spectator;
using Serilog.Configuration;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public static class CrashReportExtension
    {
        public static LoggerConfiguration CrashReport(this LoggerSinkConfiguration loggerConfiguration,
            string path)
        {
            if (loggerConfiguration == null)
            {
                throw new ArgumentNullException("loggerConfiguration", "[NullGuard] loggerConfiguration is null.");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path", "[NullGuard] path is null.");
            }

            // Both arguments are required, and the returned configuration allows chaining.
            return loggerConfiguration.Sink(new CrashReportSink(path)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Serilog.LoggerConfiguration Serilog.CrashReportExtension::CrashReport(Serilog.Configuration.LoggerSinkConfiguration,System.String)' is null.");
        }
    }
}
