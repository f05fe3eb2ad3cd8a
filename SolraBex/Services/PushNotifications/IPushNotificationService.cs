/*
 * Push notification connection whose asynchronous Connect and synchronous Disconnect each report
 * success as a bool.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.PushNotifications
{
    public interface IPushNotificationService : IDisposable
    {
        Task<bool> Connect();

        bool Disconnect();

        bool IsConnected { get; }
    }
}
