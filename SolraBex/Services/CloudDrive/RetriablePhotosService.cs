/*
 * Wraps a photos service so each call runs through the inherited Retriable helper and its back-off
 * rules. Each method checks its reference arguments for null before doing anything else. It then
 * hands Retriable a lambda that captures the arguments, not an already started task, so Retriable
 * makes the wrapped call itself. A null task from Retriable is turned into an
 * InvalidOperationException instead of reaching callers. Settings, logger, network detector and
 * app status go straight to the base constructor, which the network-wait and back-off logic depend
 * on.
 */
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.PushNotifications.Model;
using Serilog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public sealed class RetriablePhotosService : RetriableCloudDriveServiceBase, IPhotosService
    {
        private readonly Amazon.CloudDrive.Services.Photos.PhotosService _base;

        public RetriablePhotosService(Amazon.CloudDrive.Services.Photos.PhotosService @base,
            IAppSettings appSettings, Serilog.ILogger logger, INetworkDetector network, IAppStatus appStatus)
            : base(appSettings, logger, network, appStatus)
        {
            // A null wrapped service is rejected here, so the methods below need no check of their
            // own on it.
            _base = @base ?? throw new ArgumentNullException(nameof(@base));
        }

        public Task<AmazonHttpResponse<Deployment>> GetUpdate(string dsn, string deviceTypeId,
            string customerRegion, OSType osType, Version osVersion,
            Version appVersion)
        {
            // Reference arguments fail at once, before the retry wrapper runs; osType is a value
            // and needs no check.
            if (dsn == null) throw new ArgumentNullException(nameof(dsn));
            if (deviceTypeId == null) throw new ArgumentNullException(nameof(deviceTypeId));
            if (customerRegion == null) throw new ArgumentNullException(nameof(customerRegion));
            if (osVersion == null) throw new ArgumentNullException(nameof(osVersion));
            if (appVersion == null) throw new ArgumentNullException(nameof(appVersion));

            return Retriable(
                       () => _base.GetUpdate(dsn, deviceTypeId, customerRegion, osType, osVersion,
                           appVersion)) ??
                   throw new InvalidOperationException(nameof(GetUpdate) + " should never return null.");
        }


        public Task<AmazonHttpResponse<RegisterResponse>> RegisterPushNotifications(
            RegisterRequest registerRequest)
        {
            if (registerRequest == null)
                throw new ArgumentNullException(nameof(registerRequest));

            // The request object is captured by the lambda, so the same instance is passed to
            // every call the wrapper makes.
            return Retriable(() => _base.RegisterPushNotifications(registerRequest)) ??
                   throw new InvalidOperationException(nameof(RegisterPushNotifications) +
                                                       " should never return null.");
        }


        /// <summary>
        /// The token may be null, for the first page, so there is nothing to check and the call
        /// goes straight into the retry wrapper.
        /// </summary>
        public Task<AmazonHttpResponse<ListPhotoCollectionResponse>>
            GetThisDayCollection([AllowNull] string nextToken = null) =>
            Retriable(() => _base.GetThisDayCollection(nextToken)) ??
            throw new InvalidOperationException(nameof(GetThisDayCollection) + " should never return null.");

        public Task<AmazonHttpResponse<AccountFeaturesResponse>>
            GetAccountFeatures() =>
            Retriable(() => _base.GetAccountFeatures()) ??
            throw new InvalidOperationException(nameof(GetAccountFeatures) + " should never return null.");

        public Task<AmazonHttpResponse<GetStoriesResponse>>
            GetStories() =>
            Retriable(() => _base.GetStories()) ??
            throw new InvalidOperationException(nameof(GetStories) + " should never return null.");

        public Task<AmazonHttpResponse<CollageNarrativeResponse>> CreateCollageNarrative(
            params string[] nodeIds)
        {
            // An empty array passes this check and is forwarded unchanged; params lets callers
            // list ids directly, as in CreateCollageNarrative("a", "b").
            if (nodeIds == null) throw new ArgumentNullException(nameof(nodeIds));

            return Retriable(() => _base.CreateCollageNarrative(nodeIds)) ??
                   throw new InvalidOperationException(nameof(CreateCollageNarrative) +
                                                       " should never return null.");
        }


        public Task<AmazonHttpResponse<ThisDayContentResponse>> GetThisDayContent(
            string ownerId, int month, int day, int year, int offset, int limit)
        {
            // The numeric arguments are forwarded as given, with no range check here, so month 13
            // or a negative offset reaches the wrapped call unchanged.
            if (ownerId == null) throw new ArgumentNullException(nameof(ownerId));

            return Retriable(() =>
                       _base.GetThisDayContent(ownerId, month, day, year, offset, limit)) ??
                   throw new InvalidOperationException(nameof(GetThisDayContent) + " should never return null.");
        }
    }
}
