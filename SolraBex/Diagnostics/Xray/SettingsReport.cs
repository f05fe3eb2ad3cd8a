/*
 * Builds the settings snippet of the diagnostics report by reading the customer's settings file
 * from local storage, mapping it onto CustomerSettingsReportModel and converting that with the
 * shared report serializer into a one-element sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics.Xray.models;
using Amazon.CloudDrive.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    public class SettingsReport : IXrayReport
    {
        private readonly ICustomerInfo _customerInfo;
        private readonly ICustomerSettings _customerSettings;

        public SettingsReport(
            ICustomerInfo customerInfo,
            ICustomerSettings customerSettings)
        {
            if (customerInfo == null) throw new ArgumentNullException(nameof(customerInfo));
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));

            _customerInfo = customerInfo;
            _customerSettings = customerSettings;
        }

        public Task<IEnumerable<JObject>> CreateReportData()
        {
            // The file is read synchronously before the task is returned, so a missing or
            // unreadable file throws from CreateReportData itself, which XrayReporter turns into
            // an error entry.
            using (var sr = new System.IO.StreamReader(
                System.IO.Path.Combine(App.Info.LocalStoragePath, _customerInfo.GetCustomerDatabaseFileName("settings.json"))))
            {
                var customerSettings = JsonConvert.DeserializeObject<CustomerSettingsReportModel>(sr.ReadToEnd());
                // Going through DefaultJsonSerializer drops null and default values, so unset
                // settings are left out of the snippet.
                return Task.FromResult(JObject.FromObject(customerSettings,
                                                          XrayReporter.DefaultJsonSerializer).FromSingle());
            }
        }
    }
}
