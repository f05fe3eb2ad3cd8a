/*
 * Copies each listed field of a stored transfer record onto a newly constructed transfer event of
 * whatever event type the caller names.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Helpers
{
    public static class ITransferRecordExtensions
    {
        /// <summary>
        /// The new() constraint lets the object initializer build T directly. A null record fails
        /// with a NullReferenceException on the first property read, because nothing guards it.
        /// </summary>
        public static T ToEvent<T>([DisallowNull] this ITransferRecord record)
            where T : ITransferEvent, new() =>
            new T
            {
                // Values are assigned one property at a time. A field not listed here keeps its
                // default on the event.
                Id = record.Id,
                NodeId = record.NodeId,
                ParentId = record.ParentId,
                Path = record.Path,
                Size = record.Size,
                CreatedDate = record.CreatedDate,
                ModifiedDate = record.ModifiedDate,
                ScheduleId = record.ScheduleId,
                StatusChanged = record.StatusChanged,
                Status = record.Status,
                ErrorCode = record.ErrorCode,
                TargetType = record.TargetType,
                Retries = record.Retries,
                NextRetry = record.NextRetry,
                RetryReason = record.RetryReason,
                SortDate = record.SortDate,
                FriendlyName = record.FriendlyName,
            };
    }
}
