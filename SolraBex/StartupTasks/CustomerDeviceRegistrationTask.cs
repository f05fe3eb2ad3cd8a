/*
 * Registers this desktop install with the cloud service at startup. It first calls SetupAccount,
 * and only if that succeeds does it send a SetupSource request describing the device, operating
 * system and application. A successful SetupSource response supplies a source id, which is written
 * into the customer settings as DeviceSourceId so later code can read it from there. If either
 * call fails, the task ends quietly and nothing is stored.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public class CustomerDeviceRegistrationTask : StartupTask
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly ICloudDriveService _service;
        private readonly ICustomerInfo _customerInfo;
        private readonly IEnvironment _environment;
        private readonly IAppInfo _appInfo;

        public CustomerDeviceRegistrationTask([NotNull] ICustomerSettings customerSettings,
                                              [NotNull] ICustomerInfo customerInfo,
                                              [NotNull] IEnvironment environment,
                                              [NotNull] IAppInfo appInfo,
                                              [NotNull] ICloudDriveService service)
        {
            _customerSettings = customerSettings;
            _service = service;
            _customerInfo = customerInfo;
            _environment = environment;
            _appInfo = appInfo;
        }

        protected override async Task InternalRun(StartupContext args)
        {
            // Account setup gates source registration, so a non-success status returns before any
            // device details are gathered.
            var setupAccountResponse = await _service.SetupAccount().ConfigureAwait(false);

            if (!setupAccountResponse.IsSuccessStatusCode)
            {
                return;
            }

            // devicePlatform is upper-cased with the invariant culture, so an OSModel of "Windows"
            // becomes "WINDOWS" whatever the machine's locale; deviceClass is fixed for every
            // install.
            var setupSourceRequest = new SetupSourceRequest
            {
                customerId = _customerInfo.CustomerId,
                deviceClass = "DESKTOP",
                deviceFriendlyName = _customerSettings.DeviceName,
                devicePlatform = _environment.OSModel.ToUpperInvariant(),
                deviceSerialNumber = _appInfo.DeviceSerialId,
                osVersion = _environment.OS,
                sourceApplicationName = _appInfo.InternalAppName,
                sourceVersion = _appInfo.Version
            };

            var setupSourceResponse = await _service.SetupSource(setupSourceRequest).ConfigureAwait(false);

            // DeviceSourceId is overwritten only on success, so a failed call leaves any earlier
            // value in place.
            if (setupSourceResponse.IsSuccessStatusCode)
            {
                _customerSettings.DeviceSourceId = setupSourceResponse?.Data.sourceId;
            }
        }
    }
}
