/*
 * Fetches the signed-in customer's profile during startup and registers the customer and its
 * settings with the container. It also passes each endpoints change to the registered
 * ICustomerInfo. The subscription is made before the token and profile calls, so it is in place
 * even when the profile fetch fails.
 */
using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Utility;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Serilog;
using ILogger = Serilog.ILogger;
using Splat;

namespace Amazon.CloudDrive.StartupTasks {
  public class CustomerAutofacRegistrationTask : StartupTask {
    private readonly IAuthService _authService;
    private readonly IPandaService _pandaService;
    private readonly ICloudDriveService _cloudDriveService;
    private readonly ILogger _logger;

    public CustomerAutofacRegistrationTask([NotNull] IAuthService authService, [NotNull] IPandaService pandaService, [NotNull] ICloudDriveService cloudDriveService, [NotNull] ILogger logger) {
      _pandaService = pandaService;
      _authService = authService;
      _cloudDriveService = cloudDriveService;
      _logger = logger;
    }

    protected override async Task InternalRun(StartupContext args) {
      _cloudDriveService.EndpointsChanging.Subscribe(OnEndpointsChanging);
      
      var accessToken = await _authService.GetAccessTokenAsync().ConfigureAwait(false);

      try {
        var user = await _pandaService.GetUserProfileAsync(accessToken).ConfigureAwait(false);

        user.RegisterCustomerAndCustomerSettingsWithAutoFac();
      }
      catch (System.Exception) {
        // On any failure a health metric is recorded and the token's expiry is logged. The
        // exception is then rethrown with its stack intact, so this startup task fails.
        App.AddHealthMetric(HealthMetrics.AmazonAuth.GetUserProfileError);
        _logger.Error($@"[GetUserProfile Failure] Unable to fetch user profile settings (see crash log for more details)\n
                                   \tAccess-Token: {accessToken.Value.Obfuscate()}\n
                                   \tExpiration: {accessToken.Expiration} (IsExpired: {accessToken.IsExpired})");
        throw;      
      }
    }

    private void OnEndpointsChanging(GetEndpointsResponse endpoints) {
      // If no ICustomerInfo is registered yet, the change is ignored.
      Locator.CurrentMutable.GetService<ICustomerInfo>()?.ParseEndpoints(endpoints);
    }
  }
}
