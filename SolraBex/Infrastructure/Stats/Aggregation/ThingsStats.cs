/*
 * Things-category stat built from the customer's search-key aggregations. Each recognized thing
 * becomes a value with its match count, and the number of values is capped by a setting. Its web
 * link filters by the given thing query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using NullGuard;

namespace Amazon.CloudDrive.Infrastructure.Stats.Aggregation
{
    public sealed class ThingsStats : AggregationStatBase
    {
        public ThingsStats(ICloudDriveService cloudDriveService, IAppSettings appSettings)
            : base(cloudDriveService)
        {
            if (cloudDriveService == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveService));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            _appSettings = appSettings;
        }

        public override CloudDriveLink WebLinkFilter([AllowNull] string query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            return CloudDriveLink.GetThingsLink(query);
        }

        public override AggregationCategory Category => AggregationCategory.Things;

        protected override async Task<List<AggregationStatValue>> InnerGenerateStats()
        {
            var response = await _cloudDriveService.GetSearchKey(SearchContext.Customer).ConfigureAwait(false);
            var thingsData = response.Data?.Aggregations?.Things;

            // No things data gives an empty list, so the provider treats this stat as invalid.
            if (thingsData == null || thingsData.Count == 0)
            {
                return new List<AggregationStatValue>();
            }

            // Names are made readable by turning underscores into spaces and upper-casing them;
            // hot_air_balloon becomes HOT AIR BALLOON.
            return thingsData.Select(aggregationMatch =>
                    new AggregationStatValue(aggregationMatch.Count, aggregationMatch.Match.Replace("_", " ").ToUpper()))
                .Take(_appSettings.HomeTabMaxThingsStatsCount)
                .ToList();
        }

        private IAppSettings _appSettings;
    }
}
