/*
 * Quits the application through the injected IAppShutdown service, ignoring the command parameter.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Commands
{
    public class QuitAppCommand : CommandBase
    {
        private readonly IAppShutdown _appShutdown;

        public QuitAppCommand([NotNull] IAppShutdown appShutdown)
        {
            _appShutdown = appShutdown;
        }

        public override void Execute([CanBeNull] object parameter)
        {
            _appShutdown.Quit();
        }
    }
}
