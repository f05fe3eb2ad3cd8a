/*
 * Turns an incoming URL into a PhotosRequest and picks the handler whose Name equals the request's
 * host part, then awaits it. One health metric is recorded per outcome: unparsable URL, no
 * handler, handled, not handled, or handler exception. Exceptions from a handler are logged and
 * counted rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure.Url.Handlers;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure.Url
{
    /// <inheritdoc cref="IUrlRouter" />
    public class UrlRouter : IUrlRouter
    {
        private readonly ILogger _logger;
        private readonly IDictionary<string, IUrlHandler> _handlerMap;

        /// <summary>
        /// Constructs a new instance of the <see cref="UrlRouter"/> class.
        /// </summary>
        /// <param name="logger"><see cref="ILogger"/> instance.</param>
        /// <param name="handlers"><see cref="IUrlHandler"/> implmentations.</param>
        public UrlRouter([NotNull] ILogger logger, [NotNull] IEnumerable<IUrlHandler> handlers)
        {
            _logger = logger;
            // Handler names become the map keys, so two handlers with the same Name make
            // ToDictionary throw here. The lookup is case-sensitive and parsed host names are
            // lowercase, so a handler is found only if its Name is lowercase.
            _handlerMap = handlers.ToDictionary(h => h.Name);
        }

        /// <inheritdoc />
        public async Task Route([NotNull] string url)
        {
            // Null means the URL was empty, was not of the app's scheme, or did not have exactly
            // one path segment. For example, host installer with the single segment quit gives
            // handler "installer" and event "quit".
            var request = PhotosRequest.FromURL(url);
            if (request == null)
            {
                _logger.Warning($"UrlRouter failed to parse request for '{url}'");
                App.AddHealthMetric(HealthMetrics.UrlRouter.BadRequest, 1);
                return;
            }

            if (_handlerMap.TryGetValue(request.HandlerName, out IUrlHandler handler))
            {
                try
                {
                    // False from the handler means it did not recognise the event; this is counted
                    // apart from exceptions.
                    var handled = await handler.Execute(request)
                        .ConfigureAwait(false);

                    if (handled)
                    {
                        App.AddHealthMetric(HealthMetrics.UrlRouter.Success, 1);
                    }
                    else
                    {
                        _logger.Warning($"{handler.GetType().Name} handler failed to handle event '{url}'");
                        App.AddHealthMetric(HealthMetrics.UrlRouter.EventNotFound, 1);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"{handler.GetType().Name} handler errored when executing '{url}'");
                    App.AddHealthMetric(HealthMetrics.UrlRouter.Errored, 1);
                }
            }
            else
            {
                _logger.Warning($"UrlRouter could nto find handler for '{url}'");
                App.AddHealthMetric(HealthMetrics.UrlRouter.HandlerNotFound, 1);
            }
        }
    }
}
