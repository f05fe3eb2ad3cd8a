/*
 * Starts periodic service availability checks. One check runs immediately and is awaited, then a
 * timer repeats the check. The interval is chosen from two app settings, depending on whether the
 * last check found the service available.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.StartupTasks {
    public class ServiceAvailabilityTask : StartupTask {
        #region Fields
        private readonly IServiceDetector _serviceDetector;
        private readonly IAppSettings _appSettings;
        private readonly TickTockTimer _timer;
        #endregion

        #region Constructor
        public ServiceAvailabilityTask(IServiceDetector serviceDetector,
                                       IAppSettings appSettings,
                                       TickTockTimer timer) {
            if(serviceDetector == null) { throw new ArgumentNullException(nameof(serviceDetector)); }
            if(appSettings == null) { throw new ArgumentNullException(nameof(appSettings)); }
            if(timer == null) { throw new ArgumentNullException(nameof(timer)); }

            _serviceDetector = serviceDetector;
            _appSettings = appSettings;
            _timer = timer;
        }
        #endregion

        #region Private
        /// <summary>
        /// Timer callback; because it is async void the timer cannot await it, so each check
        /// carries on without the timer waiting for its result.
        /// </summary>
        private async void TimerTick(DateTimeOffset tick) {
            await _serviceDetector.CheckAvailability().ConfigureAwait(false);
        }
        #endregion

        #region Protected
        protected override async Task InternalRun(StartupContext args) {
            // The first check completes before the timer is set up, so IsAvailable already
            // reflects a real result when the interval delegate is first read.
            await _serviceDetector.CheckAvailability().ConfigureAwait(false);

            _timer.TickEvery(() => _serviceDetector.IsAvailable ?
                                    TimeSpan.FromSeconds(_appSettings.ServiceAvailabilityCheckTimeInSeconds) :
                                    TimeSpan.FromSeconds(_appSettings.ServiceUnavailabilityCheckTimeInSeconds),
                             TimerTick);
        }
        #endregion
    }
}
