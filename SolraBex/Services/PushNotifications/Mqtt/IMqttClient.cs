/*
 * MQTT client where Connect by client id is synchronous, Subscribe to a topic is asynchronous, and
 * incoming payloads arrive as raw byte arrays.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.PushNotifications.Mqtt
{
    public interface IMqttClient : IDisposable
    {
        bool IsConnected { get; }

        IObservable<byte[]> MessageReceived { get; }

        IObservable<bool> ConnectionLost { get; }

        bool Connect(string clientId);

        Task<bool> Subscribe(string topic);

        bool Disconnect();
    }
}
