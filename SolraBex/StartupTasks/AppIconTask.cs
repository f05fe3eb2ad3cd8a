/*
 * Two startup tasks are nested in a holder class, and both drive the app icon service.
 * StartAppIcon initializes the service. StartShowingFullMenu switches the service to the mode in
 * StartupExtensions.AppMode and then publishes AppUiReadyEvent. Both do their work synchronously
 * and hand back an already completed task.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.StartupTasks
{
    public abstract class AppIconTask
    {
        public class StartAppIcon : StartupTask
        {
            private readonly IAppIconService _appIconService;

            public StartAppIcon([NotNull] IAppIconService appIconService)
            {
                _appIconService = appIconService;
            }

            protected override Task InternalRun(StartupContext args)
            {
                _appIconService.Initialize();

                // Task.FromResult(true) is a finished Task<bool> that serves as the plain Task the
                // override must return; the bool value carries no meaning.
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Only this task carries RunFrequency.Always; StartAppIcon has no RunContext attribute.
        /// </summary>
        [RunContext(Frequency = RunFrequency.Always)]
        public class StartShowingFullMenu : StartupTask
        {
            private readonly IAppIconService _appIconService;
            private readonly IEventService _eventService;

            public StartShowingFullMenu([NotNull] IAppIconService appIconService,
                                        [NotNull] IEventService eventService)
            {
                _eventService = eventService;
                _appIconService = appIconService;
            }


            protected override Task InternalRun(StartupContext args)
            {
                _appIconService.SwitchMode(StartupExtensions.AppMode);

                // Publishing comes after SwitchMode returns, so the ready event goes out only once
                // the icon mode has been set.
                _eventService.Publish(new AppUiReadyEvent());

                return Task.FromResult(true);
            }
        }
    }
}
