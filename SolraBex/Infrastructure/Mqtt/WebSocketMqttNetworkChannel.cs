/*
 * Lets the M2Mqtt client run over a WebSocket4Net connection that uses the mqttv3.1 subprotocol.
 * The socket's DataReceived event pushes incoming bytes into a shared ReadWriteStream, and the
 * client's Receive calls read from that stream; Send writes straight to the socket. Connect opens
 * the socket and then blocks on an AutoResetEvent, which the Opened and Closed handlers signal.
 * The Error handler stores the last exception so a failed Connect can rethrow it. Dispose unhooks
 * every handler before it releases the socket and the wait handle.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading;
using Amazon.CloudDrive.Diagnostics;
using NullGuard;
using Serilog;
using Serilog.Events;
using SuperSocket.ClientEngine;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using WebSocket4Net;

namespace Amazon.CloudDrive.Infrastructure.Mqtt
{
    public class WebSocketMqttNetworkChannel : IMqttNetworkChannel
    {
        public WebSocketMqttNetworkChannel([AllowNull] string url, [AllowNull] ILogger logger)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _logger = logger;
            _receiveBuffer = new ReadWriteStream();
            _webSocketStateChanged = new AutoResetEvent(false);
            // No WebSocket-level pings are sent. NoDelay turns off Nagle batching, so small MQTT
            // packets go out at once.
            _webSocket = new WebSocket(url, "mqttv3.1")
            {
                NoDelay = true,
                EnableAutoSendPing = false
            };

            _webSocket.DataReceived += WebSocketOnDataReceived;
            _webSocket.Error += WebSocketOnError;
            _webSocket.Opened += WebSocketOnOpened;
            _webSocket.Closed += WebSocketOnClosed;
        }

        private void WebSocketOnError([AllowNull] object sender, [AllowNull] ErrorEventArgs eventArgs)
        {
            // The error is kept so Connect can throw the transport's own error. It is never
            // cleared, so a later failed Connect may rethrow an older error.
            _lastException = eventArgs.Exception;
            _logger.Error(eventArgs.Exception, "Received websocket transport error.");
        }

        private void WebSocketOnOpened([AllowNull] object sender, [AllowNull] EventArgs eventArgs)
        {
            _logger.Information("WebSocket transport opened.");
            _webSocketStateChanged.Set();
        }

        private void WebSocketOnClosed([AllowNull] object sender, [AllowNull] EventArgs eventArgs)
        {
            _logger.Information("WebSocket transport closed.");

            if (eventArgs is ClosedEventArgs closedEventArgs)
            {
                // Counts one close, keyed by the code's name in the Rfc6455CloseStatusCode enum; a
                // code with no enum member is counted under NoStatusCode.
                App.AddHealthMetric(
                    "Rfc6455CloseStatusCode",
                    new Dictionary<string, long>
                    {
                        {Enum.GetName(typeof(HealthMetrics.Rfc6455CloseStatusCode), closedEventArgs.Code) ?? "NoStatusCode", 1L}
                    },
                    level: LogEventLevel.Information);
            }

            // Wakes a Connect that is waiting, so a close during opening ends the wait at once
            // instead of after the timeout.
            _webSocketStateChanged.Set();
            // The receive buffer belongs to this channel and is closed together with the
            // transport.
            _receiveBuffer.Close();
        }

        private void WebSocketOnDataReceived([AllowNull] object sender, [AllowNull] DataReceivedEventArgs eventArgs)
        {
            // Runs on the socket's event thread. Each frame is appended whole, so Receive sees one
            // continuous byte stream with no frame boundaries.
            _receiveBuffer.Write(eventArgs.Data, 0, eventArgs.Data.Length);
        }

        public int Receive([AllowNull] byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // Reads at most buffer.Length bytes; the count returned can be smaller than the
            // buffer.
            return _receiveBuffer.Read(buffer, 0, buffer.Length);
        }

        public int Receive([AllowNull] byte[] buffer, int timeout)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            return _receiveBuffer.Read(buffer, 0, buffer.Length);
        }

        public int Send([AllowNull] byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // The whole buffer goes out as one frame, and its full length is reported because the
            // socket call returns no count.
            _webSocket.Send(buffer, 0, buffer.Length);
            return buffer.Length;
        }

        public void Close() { _webSocket.Close(); }

        public void Connect()
        {
            // A repeated Connect on an open socket does nothing.
            if (_webSocket.State == WebSocketState.Open)
            {
                return;
            }

            _webSocket.Open();
            // Waits until the socket either opens or closes; an open that never answers counts as
            // failed after the timeout (and is retried by the client).
            _webSocketStateChanged.WaitOne(OpenTimeout);

            // A close and a timeout both leave the socket not Open, so this one check covers both.
            if (_webSocket.State != WebSocketState.Open)
            {
                // The error recorded by the Error handler comes first; otherwise the MQTT
                // library's communication exception signals a failed connection.
                throw _lastException ?? new MqttCommunicationException();
            }
        }

        public void Accept() { throw new NotSupportedException(); }

        /// <summary>
        /// Handlers are removed first, so late socket events cannot reach the disposed wait handle.
        /// </summary>
        public void Dispose()
        {
            _webSocket.DataReceived -= WebSocketOnDataReceived;
            _webSocket.Error -= WebSocketOnError;
            _webSocket.Opened -= WebSocketOnOpened;
            _webSocket.Closed -= WebSocketOnClosed;

            _webSocket.Dispose();
            _webSocketStateChanged.Dispose();
        }

        public bool DataAvailable => _receiveBuffer.Length > 0;

        /// <summary>
        /// Longest time Connect waits for the socket to open or close.
        /// </summary>
        private static readonly TimeSpan OpenTimeout = TimeSpan.FromSeconds(30);
        private readonly ILogger _logger;
        private readonly WebSocket _webSocket;
        private readonly ReadWriteStream _receiveBuffer;
        /// <summary>
        /// Resets after it releases one waiter, so each Set satisfies a single WaitOne.
        /// </summary>
        private readonly AutoResetEvent _webSocketStateChanged;

        /// <summary>
        /// Written by the Error handler on the socket's thread and read by Connect; it stays null
        /// until an error occurs.
        /// </summary>
        private Exception _lastException;
    }
}
