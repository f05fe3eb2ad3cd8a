/*
 * Handles requests routed to the "installer" name. Only the "quit" event is acted on: it shuts the
 * app down and records a health metric, and every other event reports unhandled.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Infrastructure.Url.Handlers
{
    /// <inheritdoc cref="IUrlHandler" />
    public class InstallerUrlHandler : IUrlHandler
    {
        private const string HandlerName = "installer";

        private readonly IAppShutdown _appShutdown;

        /// <summary>
        /// Constructs a new instance of the <see cref="InstallerUrlHandler"/>.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public InstallerUrlHandler(IAppShutdown appShutdown)
        {
            _appShutdown = appShutdown;
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public string Name => HandlerName;

        /// <inheritdoc />
        public Task<bool> Execute(PhotosRequest request)
        {
            // Stays false for any other event name, which UrlRouter logs as a warning and counts
            // as EventNotFound.
            bool handled = false;

            // PhotosRequest.FromURL lowercases the whole URL before parsing, so "QUIT" matches
            // here too.
            if (request.EventName == "quit")
            {
                _appShutdown.Quit();
                handled = true;
                App.AddHealthMetric(HealthMetrics.InstallerUrlHandler.Quit, 1);
            }

            return Task.FromResult(handled);
        }
    }
}
