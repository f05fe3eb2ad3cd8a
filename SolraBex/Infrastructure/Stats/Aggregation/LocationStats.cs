/*
 * Location-category stat that asks the cloud service for the customer's location aggregation. It
 * reduces the answer to a single value: the number of places, labelled with the localized places
 * string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Resources;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure.Stats.Aggregation
{
    public sealed class LocationStats : AggregationStatBase
    {
        public LocationStats(ICloudDriveService cloudDriveService) : base(cloudDriveService)
        {
            if (cloudDriveService == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveService));
            }
        }

        public override CloudDriveLink WebLinkFilter([AllowNull] string query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // Every query yields the same places-filter link.
            return CloudDriveLink.LaunchWithPlacesFilter;
        }

        public override AggregationCategory Category => AggregationCategory.Location;

        protected override async Task<List<AggregationStatValue>> InnerGenerateStats()
        {
            var response = await _cloudDriveService.GetAggregation(Category, AggregationContext.Customer).ConfigureAwait(false);
            // Missing response data or no aggregations gives an empty list, which makes the stat
            // invalid, so the provider looks for another stat.
            var data = response.Data?.Aggregations;
            if (data == null || data.Count == 0)
            {
                return new List<AggregationStatValue>();
            }

            // A single entry: 12 aggregation entries give count 12 with the places label.
            return new List<AggregationStatValue>
            {
                new AggregationStatValue(data.Count, Strings.clouddrive_desktop_hometab_places)
            };
        }
    }
}
