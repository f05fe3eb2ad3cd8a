/*
 * Collects host OS name and version, plus app process, version, device, region and marketplace
 * values, into JSON objects for an Xray report. The injected IAppInfo supplies the per-app values,
 * and App.Environment supplies OS, locale and marketplace data. XrayReporter adds each returned
 * object to its flat payload array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    public class AppMetadataReport : IXrayReport
    {
        private readonly IAppInfo _appInfo;

        public AppMetadataReport(IAppInfo appInfo)
        {
            // Rejecting null here lets CreateReportData read _appInfo without its own check.
            if (appInfo == null) throw new ArgumentNullException(nameof(appInfo));

            _appInfo = appInfo;
        }

        /// <summary>
        /// Builds two snippets, each tagged by snippetName. The work is synchronous, so an
        /// exception here is thrown before any task exists, and XrayReporter records it as an error
        /// entry.
        /// </summary>
        public Task<IEnumerable<JObject>> CreateReportData()
        {
            // OSVersion is converted with ToString so it is stored as a JSON string value.
            var hostDetails = new JObject
            {
                {"snippetName", "hostDetails"},
                {"hostOsName", App.Environment.OSModel},
                {"hostOsVersion", App.Environment.OSVersion.ToString()}
            };

            var appDetails = new JObject
            {
                {"snippetName", "appDetails"},
                {"process", _appInfo.SpectatorName},
                {"version", _appInfo.Version},
                {"deviceType", _appInfo.DeviceTypeId},
                {"deviceSerialNumber", _appInfo.DeviceSerialId},
                {"countryOfResidence", App.Environment.Localization.Region},
                {"marketplaceID", App.Environment.DomainProvider.GetMarketplaceId()}
            };

            // Host details come before app details, and XrayReporter keeps that order when it adds
            // them to the payload.
            var reportData = new List<JObject>
            {
                hostDetails,
                appDetails
            };

            return Task.FromResult(reportData.AsEnumerable());
        }
    }
}
