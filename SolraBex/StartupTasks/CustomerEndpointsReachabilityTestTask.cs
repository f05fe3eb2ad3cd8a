/*
 * Checks that the customer's endpoints can be fetched at startup, retrying a configured number of
 * times and waiting for the network before each attempt. A non-success status and an exception
 * both count as a failed attempt. When every attempt fails, it records a fatal health metric, logs
 * the failure, shows a warning dialog and quits the app only if the dialog returns true.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.StartupTasks {
  public class CustomerEndpointsReachabilityTestTask : StartupTask {
    private readonly ICloudDriveService _service;
    private readonly ILogger _logger;
    private readonly IAppSettings _appSettings;
    private readonly IAppShutdown _appShutdown;
    private readonly INetworkDetector _network;
    private readonly IDialogService _dialogService;

    public CustomerEndpointsReachabilityTestTask([NotNull] ICloudDriveService service, [NotNull] ILogger logger, [NotNull] IAppSettings appSettings, [NotNull] IAppShutdown appShutdown, [NotNull] INetworkDetector network, [NotNull] IDialogService dialogService) {
      _service = service;
      _logger = logger;
      _appSettings = appSettings;
      _appShutdown = appShutdown;
      _network = network;
      _dialogService = dialogService;
    }

    private static readonly TimeSpan WaitTimeForLogging = TimeSpan.FromSeconds(5.0);

    protected override async Task InternalRun(StartupContext args) {
      // With retries at 3 and a 10 second gap, there are at most three attempts, with a 10 second
      // delay after each failure, including the last. With retries at 0 the loop is skipped and
      // the fatal path runs at once.
      for (var i = 0; i < _appSettings.CloudDriveEndpointsRetries; i++) {
        try {
          await _network.WaitUntilNetworkIsAvailable();

          var response = await _service.GetEndpoints().ConfigureAwait(false);

          if (response.IsSuccessStatusCode) {
            _logger.Information("Successfully retrieved endpoints.");
            return;
          }
          else {
            _logger.Information("Get endpoints was not successful.");
          }
        }
        catch (Exception ex) {
          _logger.Error(ex, "Failed to get endpoints for customer.");
        }

        await Task.Delay(TimeSpan.FromSeconds(_appSettings.CloudDriveEndpointsBetweenRetriesInSeconds)).ConfigureAwait(false);
      }

      App.AddHealthMetric(HealthMetrics.Fatal.CannotRetreiveGetEndpoints);
      _logger.Fatal("Cannot retrieve get endpoints after {retries} retries, shutting down the app.", _appSettings.CloudDriveEndpointsRetries);

      var result = await _dialogService.ShowWarning(Strings.clouddrive_desktop_getendpointserror_title, Strings.clouddrive_desktop_getendpointserror_message).ConfigureAwait(false);

      // A false result returns normally without quitting, so startup carries on.
      if (result) {
        await Task.Delay(WaitTimeForLogging).ConfigureAwait(false);
        _appShutdown.Quit();
      }
    }
  }
}
