/*
 * Checks network availability once at startup and then keeps checking on a timer, on every launch.
 * The interval is re-read through a delegate. It uses the connected setting while the detector
 * reports the network as available and the disconnected setting otherwise.
 */
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Infrastructure;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Frequency = RunFrequency.Always)]
    public class NetworkAvailabilityTask : StartupTask
    {
        private readonly INetworkDetector _networkDetector;
        private readonly IAppSettings _appSettings;
        private readonly TickTockTimer _timer;

        public NetworkAvailabilityTask([NotNull] INetworkDetector networkDetector, [NotNull] IAppSettings appSettings, [NotNull] TickTockTimer timer)
        {
            _networkDetector = networkDetector;
            _appSettings = appSettings;
            _timer = timer;
        }

        /// <summary>
        /// Each tick starts a background availability check; because this method is async void, the
        /// caller cannot await it or observe its failures.
        /// </summary>
        private async void TimerTick(System.DateTimeOffset tick)
        {
            await _networkDetector.CheckAvailabilityAsync(isBackground: true).ConfigureAwait(false);
        }

        protected override async Task InternalRun(StartupContext args)
        {
            await _networkDetector.CheckAvailabilityAsync(isBackground: true).ConfigureAwait(false);
            _timer.TickEvery(() =>
                             System.TimeSpan.FromSeconds(_networkDetector.IsAvailable
                                                         ? _appSettings.NetworkAvailabilityCheckTimeInSeconds
                                                         : _appSettings.DisconnectedNetworkAvailabilityCheckTimeInSeconds),
                             TimerTick,
                             null,
                             System.DateTimeOffset.Now);
        }
    }
}
