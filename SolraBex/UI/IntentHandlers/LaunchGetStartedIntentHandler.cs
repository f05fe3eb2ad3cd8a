/*
 * Opens the Ftue window in its GetStarted source when the matching intent arrives. It awaits the
 * window service's ShowDialog, so the handler's task ends only when that call completes.
 * [UsedImplicitly] tells JetBrains code analysis not to report the class as unused.
 */
using Amazon.CloudDrive.Services.Events.EventHandlers;
using NullGuard;
using System.Threading.Tasks;
using JetBrains.Annotations;
using System;

using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.FtueWindow;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    [UsedImplicitly]
    public class LaunchGetStartedIntentHandler : AsyncIntentEventHandler<LaunchGetStartedIntent>
    {
        private readonly IFtueWindowService _ftueWindowService;

        public LaunchGetStartedIntentHandler([AllowNull]IFtueWindowService ftueWindowService)
        {
            if (ftueWindowService == null)
            {
                throw new ArgumentNullException(nameof(ftueWindowService));
            }

            _ftueWindowService = ftueWindowService;
        }

        protected override async Task ExecuteAsync(LaunchGetStartedIntent value)
        {
            await _ftueWindowService.ShowDialog(FtueWindowSource.GetStarted).ConfigureAwait(false);
        }
    }
}
