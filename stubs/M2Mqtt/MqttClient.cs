// Stand-in for the M2Mqtt MQTT client library (the library is not served by the package registry).
// A small MQTT 3.1.1 client over an IMqttNetworkChannel: connect, subscribe, receive publishes, keep-alive, disconnect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;
using Tracer = uPLibrary.Networking.M2Mqtt.Utility.Trace;

namespace uPLibrary.Networking.M2Mqtt
{
    public interface IMqttNetworkChannel
    {
        bool DataAvailable { get; }
        int Receive(byte[] buffer);
        int Receive(byte[] buffer, int timeout);
        int Send(byte[] buffer);
        void Close();
        void Connect();
        void Accept();
    }

    public class MqttClient
    {
        private const int ResponseTimeoutMs = 30000;
        private const byte Connect_ = 0x10, ConnAck = 0x20, Publish = 0x30, PubAck = 0x40, Subscribe_ = 0x80,
            SubAck = 0x90, PingReq = 0xC0, PingResp = 0xD0, Disconnect_ = 0xE0;

        private readonly IMqttNetworkChannel _channel;
        private readonly object _sendLock = new object();
        private readonly AutoResetEvent _connAckReceived = new AutoResetEvent(false);
        private readonly AutoResetEvent _pingRespReceived = new AutoResetEvent(false);
        private ManualResetEvent _stop;
        private byte _connAckCode;
        private int _messageId;
        private int _closed = 1;

        /// <summary>
        /// Takes a network channel that is already built, while the public constructors of M2Mqtt
        /// take a broker host name, port and TLS options and create the channel themselves.
        /// </summary>
        public MqttClient(IMqttNetworkChannel channel)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
        }

        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        public event EventHandler ConnectionClosed;
        public event EventHandler<bool> MqttPingMsgAttempt;
        public event EventHandler<string> MqttConnectionClosing;

        public bool IsConnected { get; private set; }

        public byte Connect(string clientId, ushort keepAlivePeriod)
        {
            try
            {
                _channel.Connect();
            }
            catch (Exception e)
            {
                throw new MqttCommunicationException(e);
            }

            _connAckReceived.Reset();
            _closed = 0;
            _stop = new ManualResetEvent(false);
            new Thread(ReceiveLoop) { IsBackground = true, Name = "MqttReceive" }.Start();

            // Protocol name "MQTT", level 4 (3.1.1), clean session, keep-alive in seconds, client id.
            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);
            body.WriteByte(0x02);
            body.WriteByte((byte)(keepAlivePeriod >> 8));
            body.WriteByte((byte)keepAlivePeriod);
            WriteString(body, clientId);
            Tracer.WriteLine("CONNECT clientId={0} keepAlive={1}", clientId, keepAlivePeriod);
            Send(Connect_, body.ToArray());

            if (!_connAckReceived.WaitOne(ResponseTimeoutMs))
            {
                Close("ConnectTimeout");
                throw new MqttCommunicationException();
            }

            Tracer.WriteLine("CONNACK returnCode={0}", _connAckCode);
            if (_connAckCode != 0)
            {
                Close("ConnectRefused");
                return _connAckCode;
            }

            IsConnected = true;
            if (keepAlivePeriod > 0)
            {
                var stop = _stop;
                new Thread(() => KeepAliveLoop(keepAlivePeriod * 1000, stop)) { IsBackground = true, Name = "MqttKeepAlive" }.Start();
            }
            return _connAckCode;
        }

        public ushort GetMessageId()
        {
            while (true)
            {
                var id = (ushort)Interlocked.Increment(ref _messageId);
                if (id != 0)
                {
                    return id;
                }
            }
        }

        /// <summary>
        /// The caller supplies the message id here, while M2Mqtt's Subscribe(topics, qosLevels)
        /// allocates the id itself and returns it.
        /// </summary>
        public ushort Subscribe(ushort messageId, string[] topics, byte[] qos)
        {
            var body = new MemoryStream();
            body.WriteByte((byte)(messageId >> 8));
            body.WriteByte((byte)messageId);
            for (var i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qos[i]);
            }
            Tracer.WriteLine("SUBSCRIBE messageId={0} topics={1}", messageId, string.Join(",", topics));
            Send(Subscribe_ | 0x02, body.ToArray());
            return messageId;
        }

        public void Disconnect()
        {
            Tracer.WriteLine("DISCONNECT");
            if (_closed == 1)
            {
                return;
            }
            try
            {
                Send(Disconnect_, new byte[0]);
            }
            finally
            {
                Close("Disconnect");
            }
        }

        private void KeepAliveLoop(int periodMs, ManualResetEvent stop)
        {
            while (!stop.WaitOne(periodMs))
            {
                bool success;
                try
                {
                    _pingRespReceived.Reset();
                    Tracer.WriteLine("PINGREQ");
                    Send(PingReq, new byte[0]);
                    success = WaitHandle.WaitAny(new WaitHandle[] { _pingRespReceived, stop }, Math.Min(periodMs, ResponseTimeoutMs)) == 0;
                }
                catch (MqttCommunicationException)
                {
                    success = false;
                }
                if (stop.WaitOne(0))
                {
                    return;
                }
                Raise(() => MqttPingMsgAttempt?.Invoke(this, success));
                if (!success)
                {
                    Close("PingTimeout");
                    return;
                }
            }
        }

        private void ReceiveLoop()
        {
            try
            {
                while (true)
                {
                    var header = new byte[1];
                    if (!ReadFully(header))
                    {
                        break;
                    }
                    int length = 0, shift = 0;
                    var one = new byte[1];
                    do
                    {
                        if (!ReadFully(one))
                        {
                            throw new EndOfStreamException();
                        }
                        length |= (one[0] & 0x7F) << shift;
                        shift += 7;
                    }
                    while ((one[0] & 0x80) != 0);
                    var body = new byte[length];
                    if (length > 0 && !ReadFully(body))
                    {
                        throw new EndOfStreamException();
                    }
                    Handle(header[0], body);
                }
                Close("ConnectionLost");
            }
            catch (Exception e)
            {
                Tracer.WriteLine("Receive failed: {0}", e.Message);
                Close("ReceiveError");
            }
        }

        private void Handle(byte header, byte[] body)
        {
            switch (header & 0xF0)
            {
                case ConnAck:
                    _connAckCode = body[1];
                    _connAckReceived.Set();
                    break;
                case PingResp:
                    Tracer.WriteLine("PINGRESP");
                    _pingRespReceived.Set();
                    break;
                case SubAck:
                    var granted = new byte[body.Length - 2];
                    Array.Copy(body, 2, granted, 0, granted.Length);
                    var subscribedId = (ushort)((body[0] << 8) | body[1]);
                    Tracer.WriteLine("SUBACK messageId={0}", subscribedId);
                    Raise(() => MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs(subscribedId, granted)));
                    break;
                case Publish:
                    var qos = (byte)((header >> 1) & 0x03);
                    var topicLength = (body[0] << 8) | body[1];
                    var topic = Encoding.UTF8.GetString(body, 2, topicLength);
                    var offset = 2 + topicLength;
                    var publishId = 0;
                    if (qos > 0)
                    {
                        publishId = (body[offset] << 8) | body[offset + 1];
                        offset += 2;
                    }
                    var message = new byte[body.Length - offset];
                    Array.Copy(body, offset, message, 0, message.Length);
                    Tracer.WriteLine("PUBLISH topic={0} qos={1} bytes={2}", topic, qos, message.Length);
                    var args = new MqttMsgPublishEventArgs(topic, message, (header & 0x08) != 0, qos, (header & 0x01) != 0);
                    Raise(() => MqttMsgPublishReceived?.Invoke(this, args));
                    // Only QoS 1 publishes are acknowledged, so a QoS 2 publish gets no PUBREC and
                    // its exchange goes no further, unlike M2Mqtt, which runs the QoS 2
                    // PUBREC/PUBREL/PUBCOMP exchange.
                    if (qos == MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE)
                    {
                        Send(PubAck, new[] { (byte)(publishId >> 8), (byte)publishId });
                    }
                    break;
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var chunk = read == 0 ? buffer : new byte[buffer.Length - read];
                var n = _channel.Receive(chunk);
                if (n <= 0)
                {
                    return false;
                }
                if (chunk != buffer)
                {
                    Array.Copy(chunk, 0, buffer, read, n);
                }
                read += n;
            }
            return true;
        }

        private void Send(int header, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte((byte)header);
            var length = body.Length;
            do
            {
                var digit = (byte)(length & 0x7F);
                length >>= 7;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            }
            while (length > 0);
            packet.Write(body, 0, body.Length);
            try
            {
                lock (_sendLock)
                {
                    _channel.Send(packet.ToArray());
                }
            }
            catch (Exception e)
            {
                throw new MqttCommunicationException(e);
            }
        }

        private void Close(string reason)
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1)
            {
                return;
            }
            Tracer.WriteLine("Connection closing: {0}", reason);
            Raise(() => MqttConnectionClosing?.Invoke(this, reason));
            IsConnected = false;
            _stop.Set();
            try
            {
                _channel.Close();
            }
            catch (Exception e)
            {
                Tracer.WriteLine("Channel close failed: {0}", e.Message);
            }
            Raise(() => ConnectionClosed?.Invoke(this, EventArgs.Empty));
        }

        // A failing handler must not tear down the receive or keep-alive thread.
        private static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception e)
            {
                Tracer.WriteLine("Event handler failed: {0}", e);
            }
        }

        private static void WriteString(Stream stream, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            stream.WriteByte((byte)(bytes.Length >> 8));
            stream.WriteByte((byte)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
