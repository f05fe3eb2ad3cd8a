/*
 * Time-category stat whose values come from the local database, not the cloud service. Its web
 * link filters by the given date query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure.Stats.Aggregation
{
    public sealed class DateStats : AggregationStatBase
    {
        public DateStats(ICloudDriveService cloudDriveService, ICloudDriveDatabase cloudDriveDatabase) : base(cloudDriveService)
        {
            if (cloudDriveService == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveService));
            }

            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveDatabase));
            }

            _cloudDriveDatabase = cloudDriveDatabase;
        }

        public override AggregationCategory Category => AggregationCategory.Time;

        [NotNull]
        public override CloudDriveLink WebLinkFilter([AllowNull] string query) => CloudDriveLink.GetDateLink(query);

        protected override Task<List<AggregationStatValue>> InnerGenerateStats()
        {
            // A synchronous database call wrapped in an already completed task, which the base's
            // GenerateStats still awaits.
            var response = _cloudDriveDatabase.GetDateStats();
            // A null or empty result becomes an empty list, so Stats is never null and IsValid
            // ends up false.
            if ((response != null) && response.Any())
            {
                return Task.FromResult(response);
            }

            return Task.FromResult(new List<AggregationStatValue>());
        }

        private readonly ICloudDriveDatabase _cloudDriveDatabase;
    }
}
