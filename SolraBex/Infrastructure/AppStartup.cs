/*
 * Turns launch at login on or off by writing or deleting a desktop autostart entry under the
 * user's application data folder, and reports it as on while that file exists. The entry's command
 * line comes from AppRestart.StartInfo, so it starts the app the same way a restart would, with
 * the AutoStart flag as its source argument.
 */
using System;
using System.IO;
using System.Linq;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Launch at login, kept as a desktop autostart entry in the user's configuration folder
    /// (~/.config/autostart); the entry starts the app marked as an auto start.
    /// </summary>
    public class AppStartup : IAppStartup
    {
        private readonly ILogger _logger;

        public AppStartup(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// DoNotVerify gives the path even when the folder does not exist yet.
        /// </summary>
        private static string EntryPath => Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify),
            "autostart", Constants.AppNameForLocalStorage + ".desktop");

        public bool SetApplicationStartupStatus(bool shouldSetApplicationAsStartupItem)
        {
            try
            {
                if (!shouldSetApplicationAsStartupItem)
                {
                    // Turning it off when no entry exists still succeeds, as File.Delete ignores a
                    // missing file.
                    File.Delete(EntryPath);
                    return true;
                }
                // The AutoStart flag name in lower case gives "--source-autostart".
                var start = AppRestart.StartInfo(new[] { "--source-" + AppStartupFlags.AutoStart.ToString().ToLowerInvariant() });
                // Each part is wrapped in double quotes, with inner quotes escaped by a backslash,
                // so a path with spaces such as /a b/app stays one argument: "/a b/app".
                var command = new[] { start.FileName }.Concat(start.ArgumentList).Select(a => "\"" + a.Replace("\"", "\\\"") + "\"");
                Directory.CreateDirectory(Path.GetDirectoryName(EntryPath));
                File.WriteAllText(EntryPath,
                    "[Desktop Entry]\nType=Application\nName=" + Constants.AppName + "\nExec=" + string.Join(" ", command) + "\nX-GNOME-Autostart-enabled=true\n");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set launch at login to {Value}", shouldSetApplicationAsStartupItem);
                // Any failure, such as an unwritable folder, is logged and reported as false, not
                // thrown.
                return false;
            }
        }

        public bool GetApplicationStartupStatus()
        {
            return File.Exists(EntryPath);
        }
    }
}
