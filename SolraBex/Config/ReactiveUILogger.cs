/*
 * Connects Splat's ILogger to the app's Serilog logger. Level reports the app's current Serilog
 * minimum level in Splat terms. Each Write overload converts the Splat level and forwards the
 * message, adding the exception or the caller's type as context when given.
 */
using System;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.Config
{
    /// <summary>
    /// ReactiveUI's (Splat) logger, writing to the app's Serilog logger at the app's log level.
    /// </summary>
    public class ReactiveUILogger : ILogger
    {
        public LogLevel Level
        {
            get
            {
                // Read on every call, so changes to App.LoggingLevel take effect without a new
                // logger. Verbose has no Splat counterpart and maps to Debug, while Fatal and any
                // other value map to Fatal.
                switch (App.LoggingLevel.MinimumLevel)
                {
                    case LogEventLevel.Verbose:
                    case LogEventLevel.Debug:
                        return LogLevel.Debug;
                    case LogEventLevel.Information:
                        return LogLevel.Info;
                    case LogEventLevel.Warning:
                        return LogLevel.Warn;
                    case LogEventLevel.Error:
                        return LogLevel.Error;
                    default:
                        return LogLevel.Fatal;
                }
            }
        }

        public void Write(string message, LogLevel logLevel)
        {
            App.Logger.Write(ToSerilog(logLevel), message);
        }

        public void Write(Exception exception, string message, LogLevel logLevel)
        {
            App.Logger.Write(ToSerilog(logLevel), exception, message);
        }

        public void Write(string message, Type type, LogLevel logLevel)
        {
            // ForContext(type) attaches the type's full name as SourceContext.
            App.Logger.ForContext(type).Write(ToSerilog(logLevel), message);
        }

        public void Write(Exception exception, string message, Type type, LogLevel logLevel)
        {
            App.Logger.ForContext(type).Write(ToSerilog(logLevel), exception, message);
        }

        /// <summary>
        /// Maps Splat levels back to Serilog. Fatal and any unlisted level become Fatal.
        /// </summary>
        private static LogEventLevel ToSerilog(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return LogEventLevel.Debug;
                case LogLevel.Info:
                    return LogEventLevel.Information;
                case LogLevel.Warn:
                    return LogEventLevel.Warning;
                case LogLevel.Error:
                    return LogEventLevel.Error;
                default:
                    return LogEventLevel.Fatal;
            }
        }
    }
}
