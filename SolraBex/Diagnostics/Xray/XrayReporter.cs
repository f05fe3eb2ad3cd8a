/*
 * Collects JSON snippets from every registered report, wraps them with a fixed header and uploads
 * them as one document. GenerateReport starts each report's task, waits for all of them, adds
 * every snippet to the payload and, when any exist, stamps the header with the current time before
 * uploading. The header is built once per instance, and the static serializer is the one the
 * individual reports use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.Diagnostics.Spectator.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NullGuard;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    public class XrayReporter : IXrayReporter
    {
        private const string DefaultReportName = "DesktopReport.json";
        private readonly IAppInfo _appInfo;
        private readonly IEnumerable<IXrayReport> _reports;
        private readonly XrayReportUploader _reportUploader;
        /// <summary>
        /// Holds the tasks of the current run; as a set, the same task object returned twice is
        /// kept once.
        /// </summary>
        private readonly ISet<Task<IEnumerable<JObject>>> _reportGenerationTasks;
        private JObject _header;

        public XrayReporter(
            IAppInfo appInfo,
            IEnumerable<IXrayReport> reports,
            XrayReportUploader reportUploader)
        {
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));
            if (reports == null) throw new ArgumentNullException(nameof(reports));
            if (reportUploader == null) throw new ArgumentNullException(nameof(reportUploader));

            _appInfo = appInfo;
            _reports = reports;
            _reportUploader = reportUploader;
            _reportGenerationTasks = new HashSet<Task<IEnumerable<JObject>>>();
            //IMPORTANT, xray report version must be "1.1.0"
            InitHeader();
        }

        /// <summary>
        /// Shared with the reports: skips null and default values, ignores reference loops and uses
        /// XrayContractResolver for camel case and NSObject filtering.
        /// </summary>
        public static JsonSerializer DefaultJsonSerializer = new JsonSerializer
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new XrayContractResolver(),
            DefaultValueHandling = DefaultValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public string Version { get; } = "1.1.0";

        private void InitHeader()
        {
            // Built once in the constructor, so the id GUID and marketplace id stay the same for
            // every report from this instance; the first key becomes "version".
            _header = new JObject
            {
                {"Version".ToLower(), Version},
                {"eventName", "snp.xray"},
                {"domain", "com.amazon.photos"},
                {"source", "app.desktop"},
                {"id", Guid.NewGuid()},
                {"marketPlaceId", App.Environment.DomainProvider.GetMarketplaceId()},
                {"userId", _appInfo.DeviceSerialId},
                {"product", "photos.core"}
            };
        }

        /// <summary>
        /// Generate Xray report and write it to a file
        /// </summary>
        /// <returns>True if uploaded successfully; otherwise false</returns>
        public async Task<bool> GenerateReport()
        {
            _reportGenerationTasks.Clear();
            var finalReport = new JObject();
            var payload = new JArray();

            foreach (var report in _reports)
            {
                // Only an exception thrown synchronously by CreateReportData is caught; it becomes
                // a one-entry snippet keyed by the report's ToString with the exception message.
                try
                {
                    var reportGenerationTask = report.CreateReportData();
                    _reportGenerationTasks.Add(reportGenerationTask);
                }
                catch (Exception ex)
                {
                    var error = new JObject
                    {
                        {report.ToString(), ex.Message}
                    };
                    _reportGenerationTasks.Add(Task.FromResult(error.FromSingle()));
                }
            }

            // A task that faults asynchronously makes this await throw, so GenerateReport fails
            // instead of recording an error entry.
            await Task.WhenAll(_reportGenerationTasks).ConfigureAwait(continueOnCapturedContext: false);

            foreach (var reportGenerationTask in _reportGenerationTasks)
            {
                // Result is read only after WhenAll, so it does not block; each snippet in a
                // result becomes its own payload element.
                payload.Add(reportGenerationTask.Result);
            }

            // With no reports, or reports returning no snippets, nothing is uploaded and false is
            // returned.
            if (payload.Any())
            {
                // The same header object is reused on every run, and its timestamp is overwritten
                // each time.
                _header["timestamp"] = DateTimeOffset.UtcNow.ToString();
                finalReport.Add("header", _header);
                finalReport.Add("payload".ToLower(), payload);
                // The upload is awaited but its outcome is not inspected; true means the upload
                // call completed without throwing.
                await _reportUploader.Upload(DefaultReportName, finalReport.ToString()).ConfigureAwait(continueOnCapturedContext: false);
                return true;
            }

            return false;
        }
    }
}
