/*
 * Opens a URL with the system's default handler through the shared workspace. It logs the URL
 * first, then percent-escapes it as UTF-8.
 */
using System;
using AppKit;
using Foundation;
using Serilog;

namespace Amazon.CloudDrive.Services
{
    public class BrowserLauncher : IBrowserLauncher
    {
        private ILogger _logger;

        /// <summary>
        /// The logger is required, so a missing one fails at construction rather than at the first
        /// launch.
        /// </summary>
        public BrowserLauncher(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), $"[NullGuard] {nameof(logger)} is null.");
            }
            _logger = logger;
        }

        /// <summary>
        /// A null URL throws before anything is logged. The log records the string as passed in,
        /// not the escaped form.
        /// </summary>
        public void LaunchUrl(string urlString)
        {
            if (urlString == null)
            {
                throw new ArgumentNullException(nameof(urlString), $"[NullGuard] {nameof(urlString)} is null.");
            }

            _logger.Debug("Launching {urlString}", urlString);

            // We need to escape any potentially bad characters in the URL before launching it.
            NSString escapedUrlString = new NSString(urlString).CreateStringByAddingPercentEscapes(NSStringEncoding.UTF8);

            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(escapedUrlString));
        }
    }
}
