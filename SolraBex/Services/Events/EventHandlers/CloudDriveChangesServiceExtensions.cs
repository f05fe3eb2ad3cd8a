using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Extensions for the <see cref="ICloudDriveChangesService"/>.
    /// </summary>
    public static class CloudDriveChangesServiceExtensions
    {
        /// <summary>
        /// Gets latest changes or queues a new request the moment the service is free.
        /// </summary>
        /// <param name="service">An instance implementing the <see cref="ICloudDriveChangesService"/> interface.</param>
        /// <returns>True, if we actually managed to contact the changes API, false otherwise.</returns>
        public static async Task<bool> GetLatestChangesOrQueueAsync(this ICloudDriveChangesService service)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));

            // Polls once a second instead of awaiting a signal, so a queued caller can start up to
            // a second after the service frees up. Two callers waiting together may both start at
            // once.
            while (service.IsGettingChanges)
            {
                await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
            }

            // The wait and this call are not atomic, so another request can start in between.
            return await service.GetLatestChanges().ConfigureAwait(false);
        }
    }
}
