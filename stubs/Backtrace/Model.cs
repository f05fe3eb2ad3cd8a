// Stand-in for the Backtrace crash-report client's model types (the library is not served by the package registry).
using System;
using System.Collections.Generic;

namespace Backtrace.Model
{
    public class BacktraceCredentials
    {
        public BacktraceCredentials(string backtraceHostUrl, string accessToken)
        {
            BacktraceHostUrl = backtraceHostUrl;
            AccessToken = accessToken;
        }

        public string BacktraceHostUrl { get; }
        public string AccessToken { get; }
    }

    public class BacktraceClientConfiguration
    {
        public BacktraceClientConfiguration(BacktraceCredentials credentials)
        {
            Credentials = credentials;
        }

        public BacktraceCredentials Credentials { get; }
    }

    public class BacktraceReport
    {
        public BacktraceReport(Exception exception, Dictionary<string, object> attributes)
        {
            Exception = exception;
            Attributes = attributes ?? new Dictionary<string, object>();
        }

        public Exception Exception { get; }
        public Dictionary<string, object> Attributes { get; }
        public string Factor { get; set; }
        public string Fingerprint { get; set; }
        public Guid Uuid { get; } = Guid.NewGuid();
        public DateTimeOffset Timestamp { get; } = DateTimeOffset.UtcNow;
    }
}

namespace Backtrace.Model.Database
{
    using Backtrace.Types;

    public class BacktraceDatabaseSettings
    {
        public BacktraceDatabaseSettings(string path)
        {
            DatabasePath = path;
        }

        public string DatabasePath { get; }
        public int MaxRecordCount { get; set; }
        public bool AutoSendMode { get; set; }
        public RetryBehavior RetryBehavior { get; set; }
    }
}

namespace Backtrace.Types
{
    public enum RetryBehavior
    {
        None,
        ByInterval
    }

    public enum MiniDumpType
    {
        None
    }
}
