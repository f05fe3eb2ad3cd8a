/*
 * Shows the preferences window through the injected service. When the command parameter is a
 * non-empty string naming the menu item, it first records a business metric.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.PreferencesWindow;

namespace Amazon.CloudDrive.UI.Preferences.Commands
{
    /// <summary>
    /// Shows the Preferences window, if it does not exist; otherwise, brings it to focus.
    /// </summary>
    public class LaunchPreferencesWindowCommand : CommandBase
    {
        private readonly IPreferencesWindowService _preferencesWindowService;

        public LaunchPreferencesWindowCommand(IPreferencesWindowService preferencesWindowService)
        {
            _preferencesWindowService = preferencesWindowService;
        }

        public override void Execute(object parameter)
        {
            // Any other parameter, including null, skips the metric, but the window is still
            // shown.
            if (parameter is string menuItem && !string.IsNullOrEmpty(menuItem))
                App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "Preferences", menuItem);
            _preferencesWindowService.Show();
        }
    }
}
