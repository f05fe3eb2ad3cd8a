/*
 * Wraps an M2Mqtt client over a WebSocket channel so callers can connect, subscribe and receive
 * messages as observables. Connect runs inside the inherited Retriable call and detaches then
 * reattaches the event handlers around each attempt. Subscribe checks the network first, then
 * keeps a TaskCompletionSource in _requests keyed by MQTT message id; the SUBACK handler completes
 * it, a timeout faults it, and a connection close cancels it, always under _requestsLock. Incoming
 * payloads go to MessageReceived and closes to ConnectionLost, and the overrides at the end
 * classify exceptions and responses for the base class.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.PushNotifications.Mqtt;
using JetBrains.Annotations;
using Serilog;
using ILogger = Serilog.ILogger;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Amazon.CloudDrive.Infrastructure.Mqtt
{
    /// <inheritdoc cref="IMqttClient" />
    public class AmazonMqttClient : RetriableService<AmazonMqttResponse>, IMqttClient
    {
        /// <summary>
        /// Runs once per process, before any instance exists, so every client shares one listener
        /// for the library's global Trace output.
        /// </summary>
        static AmazonMqttClient()
        {
            /*
             * When logging is enabled, the M2MqttClient calls Trace to write internal operations (i.e.
             * connect/disconnect/ping). We should assign a Trace TraceListener so that we can pipe the Mqtt Logs
             * into our internal logFile.
             * https://github.com/eclipse/paho.mqtt.m2mqtt/blob/master/M2Mqtt/Net/M2Mqtt.cs#L702
             */
            uPLibrary.Networking.M2Mqtt.Utility.Trace.TraceListener = WriteTrace;
        }

        /// <summary>
        /// The MQTT v3.1 keep alive period - as limited by our server configuration.
        /// </summary>
        private const ushort KeepAlivePeriodInSeconds = 300;

        /// <summary>
        /// Holds pending SUBSCRIBE requests keyed by the message id sent with them. An entry is
        /// removed on SUBACK, after the timeout, or when the connection closes.
        /// </summary>
        private readonly Dictionary<ushort, TaskCompletionSource<bool>> _requests;
        /// <summary>
        /// Guards every access to _requests, because Subscribe, the subscribed and closed event
        /// handlers and the timeout continuation all touch the map.
        /// </summary>
        private readonly object _requestsLock;
        private ILogger _logger;
        private readonly IAppSettings _appSettings;
        private readonly INetworkDetector _network;
        private readonly ILocalization _localization;
        private MqttClient _client;
        /// <summary>
        /// Dispose sets this to null, which is why the publish handler reaches it through ?.
        /// </summary>
        private Subject<byte[]> _messageSubject;
        private Subject<bool> _connectionLostSubject;

        /// <summary>
        /// Resolved through a Func&lt;Uri, IMqttClient&gt; factory; the broker address comes from the register response.
        /// </summary>
        public AmazonMqttClient(Uri uri, ILogger logger, IAppSettings appSettings, INetworkDetector network, ILocalization localization)
        {
            _logger = logger;
            _appSettings = appSettings;
            _network = network;
            _localization = localization;
            _requests = new Dictionary<ushort, TaskCompletionSource<bool>>();
            _requestsLock = new object();
            _messageSubject = new Subject<byte[]>();
            _connectionLostSubject = new Subject<bool>();
            // Only builds the client around the WebSocket channel; no connection is opened until
            // Connect.
            _client = new MqttClient(new WebSocketMqttNetworkChannel(uri.ToString(), logger));
        }

        private static void WriteTrace([CanBeNull] string format, [CanBeNull] params object[] args)
        {
            // string.Format would throw on a null format or args, so such trace calls are dropped.
            if (format == null || args == null)
            {
                return;
            }

            try
            {
                App.Logger.Information($"[Mqtt Trace Log] {string.Format(format, args)}");
            }
            catch (Exception e)
            {
                // string.Format throws when the placeholders don't fit the args, for example "{1}"
                // with a single argument. In that case the raw format and the comma-joined args
                // are logged, so the trace entry is not lost.
                App.Logger.Error(
                    $"[Mqtt Trace Log] Mqtt trace listener gave us some bad data to trace\n                                   \\n\\t format: {format}\n                                   \\n\\t args: {string.Join(",", args)}",
                    e);
            }
        }

        /// <inheritdoc />
        public bool IsConnected => _client?.IsConnected ?? false;

        /// <inheritdoc />
        public IObservable<byte[]> MessageReceived => _messageSubject;

        /// <inheritdoc />
        public IObservable<bool> ConnectionLost => _connectionLostSubject;

        /// <inheritdoc />
        public bool Connect([NotNull] string clientId)
        {
            // The lambda catches every exception and returns a failed response instead, so
            // failures reach the retry logic as responses with the exception attached.
            var response = this.Retriable(() =>
            {
                try
                {
                    // Handlers are removed before each attempt and added back only after Connect
                    // returns. A retried attempt therefore never attaches them twice, and an
                    // attempt that throws leaves none attached.
                    RemoveHandlers();
                    _logger.Information($"CONNECT (clientId = {clientId})");
                    // The library's CONNACK code is cast to AmazonMqttReturnCode.
                    // AmazonMqttConnectResponse counts only Accepted as success and only
                    // ServerUnavailable as retriable.
                    AmazonMqttReturnCode connACK = (AmazonMqttReturnCode)_client.Connect(clientId, KeepAlivePeriodInSeconds);
                    _logger.Information($"CONNACK return code: {connACK}");
                    AddHandlers();
                    return new AmazonMqttConnectResponse(connACK);
                }
                catch (Exception ex)
                {
                    return new AmazonMqttResponse(success: false, exc: ex);
                }
            });

            return response.IsSuccess;
        }

        /// <inheritdoc />
        public bool Disconnect()
        {
            _logger.Information("DISCONNECT");
            // Set by the library's ConnectionClosed through a local handler. The handler is
            // attached only for this call and detached in finally, so repeated Disconnect calls
            // don't pile up handlers.
            var closedEvent = new ManualResetEventSlim();
            var timeout = TimeSpan.FromSeconds(_appSettings.NotificationsRequestTimeoutInSeconds);

            void OnConnectionClosed(object sender, EventArgs e) => closedEvent.Set();

            try
            {
                if (_client != null)
                {
                    _client.ConnectionClosed += OnConnectionClosed;
                    _client.Disconnect();
                }

                // Returns true if the close event arrives within
                // NotificationsRequestTimeoutInSeconds, or if the client reports it is
                // disconnected once the wait ends. With a null client the event is never set, so
                // the full timeout passes and the result is false, because null == false is false.
                return closedEvent.Wait(timeout) || _client?.IsConnected == false;
            }
            finally
            {
                if (_client != null)
                {
                    _client.ConnectionClosed -= OnConnectionClosed;
                }
            }
        }

        /// <inheritdoc />
        [NotNull]
        public async Task<bool> Subscribe([NotNull] string topic)
        {
            // A non-null result means the network did not come up within
            // NotificationsNetworkTimeoutInSeconds, so no SUBSCRIBE is sent and false is returned.
            var response = await this.GetNetworkErrorIfOneOccurs<AmazonMqttResponse>().ConfigureAwait(false);
            if (response != null)
            {
                return false;
            }

            return await SubscribeInternal(topic).ConfigureAwait(false);
        }

        private Task<bool> SubscribeInternal(string topic)
        {
            if (_client == null)
            {
                return Task.FromResult<bool>(false);
            }
            
            // The id comes from the library and is sent with the SUBSCRIBE, so the SUBACK's
            // MessageId finds this same entry in _requests.
            var messageId = _client.GetMessageId();

            TaskCompletionSource<bool> tcs = null;
            var timeout = TimeSpan.FromSeconds(_appSettings.NotificationsRequestTimeoutInSeconds);

            lock (_requestsLock)
            {
                // If this id is already pending, its TaskCompletionSource is reused, so both
                // callers await the same acknowledgement.
                if (_requests.ContainsKey(messageId))
                {
                    tcs = _requests[messageId];
                }

                if (tcs == null)
                {
                    tcs = new TaskCompletionSource<bool>();
                    _requests.Add(messageId, tcs);
                }
            }

            _logger.Information($"SUBSCRIBE {topic}");
            _client.Subscribe(messageId, new[] { topic }, new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });

            // The continuation runs after whichever task finishes first and always removes the
            // entry. It faults the task with TimeoutException only when the delay won and the task
            // is still open. The delay is not cancelled on success.
            Task.WhenAny(tcs.Task, Task.Delay(timeout)).ContinueWith(
                t =>
                {
                    RemovePendingSubscriptionRequest(messageId);
                    if (t.Result != tcs.Task && !tcs.Task.IsCompleted)
                    {
                        tcs.TrySetException(new TimeoutException($"The request to subscribe to topic '{topic}' timed out."));
                    }
                });

                // Callers get true on SUBACK, a TimeoutException after the timeout, or a
                // cancellation if the connection closes first.
                return tcs.Task;
        }

        /// <summary>
        /// SUBACKs whose id is no longer in the map, because it already timed out or was reset, are
        /// ignored.
        /// </summary>
        private void OnTopicSubscribed(object sender, MqttMsgSubscribedEventArgs e)
        {
            lock (_requestsLock)
            {
                if (_requests.ContainsKey(e.MessageId))
                {
                    TaskCompletionSource<bool> tcs = _requests[e.MessageId];
                    tcs?.TrySetResult(true);
                    _requests.Remove(e.MessageId);
                }
            }
        }

        /// <inheritdoc />
        public void RemovePendingSubscriptionRequest(ushort messageId)
        {
            lock (_requestsLock)
            {
                if (_requests.ContainsKey(messageId))
                {
                    _requests.Remove(messageId);
                }
            }
        }

        /// <inheritdoc />
        public void ResetPendingSubscriptionRequests()
        {
            // Cancels every pending task before clearing the map, so no awaiter waits forever;
            // this runs on each connection close.
            lock (_requestsLock)
            {
                foreach (var kvp in _requests)
                {
                    kvp.Value.TrySetCanceled();
                }

                _requests.Clear();
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // Handlers are detached first, so a close raised by the Disconnect below doesn't reach
            // OnConnectionClosed or ConnectionLost during teardown.
            RemoveHandlers();
            if (_client?.IsConnected ?? false)
            { 
                Disconnect();
            }

            // Once _client is null, IsConnected reports false and later Disconnect or handler
            // calls do nothing to the client.
            _messageSubject?.Dispose();
            _messageSubject = null;
            _client = null;

            base.Dispose();
        }

        private void AddHandlers()
        {
            if (_client == null)
            {
                return;
            }

            _client.MqttMsgSubscribed += OnTopicSubscribed;
            _client.MqttMsgPublishReceived += OnMessagePublishReceived;
            _client.ConnectionClosed += OnConnectionClosed;
            _client.MqttPingMsgAttempt += OnPingAttempt;
            _client.MqttConnectionClosing += OnConnectionClosing;
        }

        private void RemoveHandlers()
        {
            if (_client == null)
            {
                return;
            }

            _client.ConnectionClosed -= OnConnectionClosed;
            _client.MqttMsgPublishReceived -= OnMessagePublishReceived;
            _client.MqttMsgSubscribed -= OnTopicSubscribed;
            _client.MqttPingMsgAttempt -= OnPingAttempt;
            _client.MqttConnectionClosing -= OnConnectionClosing;
        }

        private void OnMessagePublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            _messageSubject?.OnNext(e.Message);
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // Pending subscriptions are already cancelled when ConnectionLost observers react to
            // the loss.
            ResetPendingSubscriptionRequests();
            _connectionLostSubject.OnNext(true);
        }

        private void OnPingAttempt(object sender, bool success)
        {
            // Only failed pings are counted, one error per failure under the current region pivot.
            if (!success)
            {
                App.AddHealthMetricWithPivot(HealthMetrics.MqttPingResponse.Error, _localization.RegionPivot, 1);
            }
        }

        private void OnConnectionClosing(object sender, string closeSource)
        {
            // The close source string becomes the metric key with a count of 1, pivoted by region.
            App.AddHealthMetric(
                "MqttClosingSource",
                new Dictionary<string, long>() { { closeSource, 1 } },
                pivotNames: new Enum[] { _localization.RegionPivot });
        }

        /// <inheritdoc />
        public override bool ExceptionShouldBeBackedOff([NotNull] Exception e)
        {
            // Cancellation is never backed off, MQTT communication failures always are, and every
            // other exception is left to the base rule.
            if (e is OperationCanceledException)
            {
                return false;
            }

            if (e is MqttCommunicationException)
            {
                return true;
            }

            return base.ExceptionShouldBeBackedOff(e);
        }

        /// <inheritdoc />
        [NotNull]
        public override T GetMaxRetriesExceededResponse<T>(int retries)
        {
            // Once retries run out, the result is a failed response with a new
            // MqttCommunicationException. The cast succeeds only when T is AmazonMqttResponse or a
            // type it derives from.
            return (T)new AmazonMqttResponse(
                false,
                new MqttCommunicationException());
        }

        /// <inheritdoc />
        [CanBeNull]
        public override async Task<T> GetNetworkErrorIfOneOccurs<T>()
        {
            // Null means the network was available within NotificationsNetworkTimeoutInSeconds;
            // otherwise the result is a failed response carrying a TimeoutException.
            var result = await _network
                .WaitUntilNetworkIsAvailable(TimeSpan.FromSeconds(_appSettings.NotificationsNetworkTimeoutInSeconds))
                .GetAwaiter();

            if (result.IsAvailable)
            {
                return null;
            }

            var e = new TimeoutException($"Network was not available when checked at {DateTimeOffset.Now}.");
            return (T)new AmazonMqttResponse(success: false, exc: e);
        }

        /// <inheritdoc />
        public override bool ResponseShouldBeBackedOff<T>([NotNull] T response)
        {
            // Only failed, retriable responses are backed off. A connect refused with
            // ServerUnavailable is retried, while any other non-Accepted code is not.
            return !response.IsSuccess && response.IsRetriable;
        }

        /// <inheritdoc />
        [NotNull]
        public override Exception ConvertResponseToException<T>([NotNull] T response)
        {
            // A response without an exception still yields a plain Exception, so the caller always
            // gets a non-null value.
            return response.Exception ?? new Exception();
        }
    }
}
