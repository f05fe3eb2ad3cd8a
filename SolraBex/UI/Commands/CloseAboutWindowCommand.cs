/*
 * Closes the About window by handing the request to the window service given at construction,
 * keeping no state of its own.
 */
using Amazon.CloudDrive.UI.AboutWindow;

namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Closes the About window through its service.
    /// </summary>
    public class CloseAboutWindowCommand : CommandBase
    {
        private readonly IAboutWindowService _aboutWindowService;

        public CloseAboutWindowCommand(IAboutWindowService aboutWindowService)
        {
            _aboutWindowService = aboutWindowService;
        }

        public override void Execute([JetBrains.Annotations.CanBeNull] object parameter)
        {
            // The parameter, possibly null, is never read, so every invocation makes the same
            // call.
            _aboutWindowService.Close();
        }
    }
}
