/*
 * Keeps a push-notification link open: it registers with the photos service, connects an MQTT
 * client to the returned URL, and subscribes to the returned topic. Connect and every reconnect
 * run InnerConnect through one InterlockedExecution, which reports the outcome as a bool. Once
 * subscribed, incoming messages are parsed and published as events. A ConnectionLost signal of
 * true starts a reconnect, records how long the link lasted, and publishes a status change. An
 * intentional Disconnect or Dispose only detaches handlers and disposes the client. Failures in
 * the service's own steps are counted as health metrics and logged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.PushNotifications.Events;
using Amazon.CloudDrive.Services.PushNotifications.Model;
using Amazon.CloudDrive.Services.PushNotifications.Mqtt;
using ReactiveUI;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.PushNotifications
{
    public class PushNotificationService : IPushNotificationService
    {
        private readonly IPhotosService _photosService;
        private readonly IAuthService _authService;
        private readonly IEventService _eventService;
        private readonly INetworkDetector _networkDetector;
        private readonly ILocalization _localization;
        private readonly Func<Uri, IMqttClient> _mqttClientFactory;
        private readonly ILogger _logger;
        private readonly PushNotificationEventParser _pushEventParser;
        /// <summary>
        /// Wraps InnerConnect; the wrapper hands InnerConnect an observer, and the bool sent
        /// through it becomes Connect's result.
        /// </summary>
        private readonly InterlockedExecution<bool> _innerConnect;
        /// <summary>
        /// Set on each successful subscribe and null until the first one; used to bucket how long a
        /// lost connection lasted.
        /// </summary>
        private DateTimeOffset? _lastConnectTime;

        /// <summary>
        /// Replaced on each connect attempt; the two subscriptions below are attached to the
        /// current client only.
        /// </summary>
        private IMqttClient _amazonMqttClient;
        private IDisposable _messageReceived;
        private IDisposable _connectionLost;

        public PushNotificationService(IPhotosService photosService,
            IAppSettings appSettings,
            IAuthService authService,
            IEventService eventService,
            INetworkDetector networkDetector,
            ILocalization localization,
            Func<Uri, IMqttClient> mqttClientFactory,
            ILogger logger)
        {
            _photosService = photosService;
            _authService = authService;
            _eventService = eventService;
            _networkDetector = networkDetector;
            _localization = localization;
            _mqttClientFactory = mqttClientFactory;
            _logger = logger;

            _innerConnect = new InterlockedExecution<bool>(InnerConnect);
            _pushEventParser = new PushNotificationEventParser(appSettings, logger);
        }

        /// <summary>
        /// False when no client has been created yet.
        /// </summary>
        public bool IsConnected => _amazonMqttClient?.IsConnected ?? false;

        public async Task<bool> Connect()
        {
            return await _innerConnect.Execute().ConfigureAwait(false);
        }

        /// <summary>
        /// Passes false, so the close counts as intentional: no reconnect attempt and no status
        /// event. It always returns true.
        /// </summary>
        public bool Disconnect()
        {
            _logger.Information("Shutting down push-notifications connection.");

            InnerDisconnect(false);
            return true;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Registration counts only if the status is a success, data is present, and ClientId,
        /// RequestUrl and Topic are all non-empty, since the next steps need each of them.
        /// </summary>
        private bool HandleRegisterResponse(AmazonHttpResponse<RegisterResponse> registerResponse)
        {
            if (!registerResponse.IsSuccessStatusCode || registerResponse.Data == null)
            {
                _logger.Warning("PushNotificationService Register failed {errorType}:{errorDetails}", registerResponse.ErrorType, registerResponse.ErrorDetails);
                return false;
            }
            if (string.IsNullOrEmpty(registerResponse.Data.ClientId) ||
                string.IsNullOrEmpty(registerResponse.Data.RequestUrl) ||
                string.IsNullOrEmpty(registerResponse.Data.Topic))
            {
                _logger.Warning("PushNotificationService Register returned invalid result {clientId} {requestUrl} {topic}", registerResponse.Data.ClientId, registerResponse.Data.RequestUrl, registerResponse.Data.Topic);
                return false;
            }

            _logger.Information("PushNotificationService.Register succeeded.");
            return true;
        }

        private async Task InnerConnect(IObserver<bool> subject)
        {
            // An existing live connection is reported as success without registering again.
            if (IsConnected)
            {
                subject.OnNext(true);
            }
            else
            {
                try
                {
                    _logger.Information("Setting up push-notifications connection.");
                    // Old handlers are removed before the old client is disposed, so that client's
                    // events no longer reach this service.
                    RemoveHandlers();
                    _amazonMqttClient?.Dispose();

                    var amazonAccessToken = await _authService.GetAccessTokenAsync().ConfigureAwait(false);
                    // No token ends the attempt before the Register metric is counted.
                    if (amazonAccessToken == null)
                    {
                        subject.OnNext(false);
                        return;
                    }

                    // Counted once per registration attempt, before the call is made.
                    App.AddHealthMetric(HealthMetrics.PushNotifications.Register);
                    var registerResponse =
                        await
                            _photosService.RegisterPushNotifications(
                                new RegisterRequest {AccessToken = amazonAccessToken.Value}).ConfigureAwait(false);
                    if (!HandleRegisterResponse(registerResponse))
                    {
                        App.AddHealthMetric(HealthMetrics.PushNotificationError.RegisterFailed);
                        subject.OnNext(false);
                        return;
                    }

                    // A new client per registration, built from the returned URL; a malformed URL
                    // makes new Uri throw, which the catch below reports as false.
                    _amazonMqttClient = _mqttClientFactory(new Uri(registerResponse.Data.RequestUrl));
                    if (!_amazonMqttClient.Connect(registerResponse.Data.ClientId))
                    {
                        App.AddHealthMetric(HealthMetrics.PushNotificationError.ConnectFailed);
                        subject.OnNext(false);
                        return;
                    }

                    var subscriptionResult = await _amazonMqttClient.Subscribe(registerResponse.Data.Topic).ConfigureAwait(false);
                    if (!subscriptionResult)
                    {
                        App.AddHealthMetric(HealthMetrics.PushNotificationError.SubscribeFailed);
                        subject.OnNext(false);
                        return;
                    }

                    // Start of the lifetime that ComputeLostConnectionCounterName measures when
                    // the connection is later lost.
                    _lastConnectTime = DateTimeOffset.Now;
                    _logger.Information("ClientId: " + registerResponse.Data.ClientId + " | Subscription: " +
                                        registerResponse.Data.Topic);
                    _eventService.Publish(new PushNotificationStatusChangedEvent(true));

                    // Handlers are attached only after a full success, so failed attempts leave no
                    // subscriptions to this service.
                    AddHandlers();

                    subject.OnNext(true);
                }
                catch (Exception err)
                {
                    _logger.Error(err, "Failed to connect Push Notifications");
                    subject.OnNext(false);
                }
            }
        }

        /// <summary>
        /// When subscribed to ConnectionLost, the bool the client emits becomes unintentionalClose;
        /// true takes the reconnect path.
        /// </summary>
        private void InnerDisconnect(bool unintentionalClose = true)
        {
            if (unintentionalClose)
            {
                _logger.Information("Connection lost. Trying to reconnect...");
                _eventService.Publish(new PushNotificationStatusChangedEvent(false));

                // The lifetime metric is skipped if no connection has succeeded yet.
                if(_lastConnectTime != null)
                {
                    App.AddHealthMetricWithPivot(
                        ComputeLostConnectionCounterName(_lastConnectTime.Value),
                        _localization.RegionPivot);
                }

                // The reconnect is not awaited; HandleReconnectionResult runs on completion
                // whether the task succeeds, fails or is canceled.
                _innerConnect.Execute().ContinueWith(HandleReconnectionResult);
            }
            else
            {
                _logger.Information("Connection closed by app");
                // Handlers go first so that any ConnectionLost raised while the client is disposed
                // cannot start a reconnect.
                RemoveHandlers();
                _amazonMqttClient?.Dispose();
            }
        }

        private void AddHandlers()
        {
            // With no client, both fields end up null and RemoveHandlers has nothing to dispose.
            _messageReceived = _amazonMqttClient?.MessageReceived.Subscribe(OnMessageReceived);
            _connectionLost = _amazonMqttClient?.ConnectionLost.Subscribe(InnerDisconnect);
        }

        private void RemoveHandlers()
        {
            _messageReceived?.Dispose();
            _connectionLost?.Dispose();
        }

        /// <summary>
        /// Each parsed event is counted under its own metric and then published; anything TryParse
        /// rejects is counted as UnknownMessage and dropped.
        /// </summary>
        private void OnMessageReceived(byte[] message)
        {
            var parsedEvent = _pushEventParser.TryParse(message);
            if (parsedEvent != null)
            {
                App.AddHealthMetric(parsedEvent.NotificationMetric);
                _eventService.Publish(parsedEvent);
            }
            else
            {
                App.AddHealthMetric(HealthMetrics.PushNotifications.UnknownMessage);
            }
        }

        private void HandleReconnectionResult(Task<bool> reconnectTask)
        {
            // Only a completed task with a true result counts as success; false, faulted and
            // canceled all fall through.
            if (reconnectTask.Status == TaskStatus.RanToCompletion && reconnectTask.Result)
            {
                return;
            }

            // No further attempt is scheduled here; handlers are cleared so the half-set-up client
            // sends nothing.
            RemoveHandlers();

            // Failures while the network is unavailable are not counted as FailedToReconnect.
            if (_networkDetector.IsAvailable)
            {
                App.AddHealthMetric(HealthMetrics.PushNotifications.FailedToReconnect);
            }

            if (reconnectTask.Exception != null)
            {
                _logger.Error(reconnectTask.Exception, "Attempt to reconnect failed.");
            }
            else
            {
                _logger.Error("Attempt to reconnect failed or was canceled.");
            }
        }

        /// <summary>
        /// Buckets include the lower bound and exclude the upper. Example: 90 seconds is 1.5
        /// minutes, giving OneToTwoMinutes; exactly 60 minutes gives OneToTwoHours; 3 hours gives
        /// TwoToSixHours. A negative lifetime, caused by a clock moved backwards, falls into
        /// ZeroToOneMinute.
        /// </summary>
        private static HealthMetrics.MqttLostConnectionLifetime ComputeLostConnectionCounterName(DateTimeOffset lastConnectTime)
        {
            var lifetime = DateTimeOffset.Now - lastConnectTime;
            if (lifetime is {TotalMinutes: < 1})
            {
                return HealthMetrics.MqttLostConnectionLifetime.ZeroToOneMinute;
            }
            if (lifetime is {TotalMinutes: >= 1 and < 2})
            {
                return HealthMetrics.MqttLostConnectionLifetime.OneToTwoMinutes;
            }

            if (lifetime is {TotalMinutes: >= 2 and < 5})
            {
                return HealthMetrics.MqttLostConnectionLifetime.TwoToFiveMinutes;
            }
            if (lifetime is {TotalMinutes: >= 5 and < 20})
            {
                return HealthMetrics.MqttLostConnectionLifetime.FiveToTwentyMinutes;
            }

            if (lifetime is {TotalMinutes: >= 20 and < 60})
            {
                return HealthMetrics.MqttLostConnectionLifetime.TwentyToSixtyMinutes;
            }
            // This bucket needs at least 60 minutes and under 2 hours, so it covers exactly the
            // first hour past 60 minutes.
            if (lifetime is {TotalMinutes: >= 60, TotalHours: < 2})
            {
                return HealthMetrics.MqttLostConnectionLifetime.OneToTwoHours;
            }

            if (lifetime is { TotalHours: >= 2 and < 6 })
            {
                return HealthMetrics.MqttLostConnectionLifetime.TwoToSixHours;
            }
            if (lifetime is { TotalHours: >= 6 and < 12 })
            {
                return HealthMetrics.MqttLostConnectionLifetime.SixToTwelveHours;
            }

            return HealthMetrics.MqttLostConnectionLifetime.TwelveOrMoreHours;
        }
    }
}
