using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Constants;
using Serilog;
using JetBrains.Annotations;
using Amazon.Auth.Map;
using Newtonsoft.Json;
using Amazon.CloudDrive.Metrics;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// This is the main CloudDrive service client class.
    /// Before using any API in this class you need to set your authentication manager and have an authenticated session.
    /// This calls uses a .Net 4.0 feature called TPL (Task Parallel Library).
    /// The tasks can be asynchronous if you perform an operation on the task instance you've got. 
    /// For example:
    /// GetMetadata().Result, get the result and keeps the task synchronous
    /// GetMetadata().ContinueWith(t => {}), asynchronous code that keeps on executing after the the method call is ended, in contrast to synchronous code that wquld block the execution.
    /// Follow http://blogs.msdn.com/b/pfxteam/archive/2012/05/05/async-await-for-c-and-visual-basic.aspx to learn more about async flow in .NET.
    /// </summary>
    [PublicAPI]
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider
    {
        /// <summary>
        /// Gets the usage and quota for a specific user.
        /// </summary>
        /// <returns>The usage and quota information for the user.</returns>
        public async Task<AmazonHttpResponse<GetUsageResponse>> GetUsage()
        {
            var url = await GetAccountUrl("usage").ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Get, url);
            // The response is disposed only after the body has been read into the returned object.
            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                return await response.TryReadAsAmazonResponseAsync<GetUsageResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Setups the source, such as an amazon drive client, or a device.
        /// </summary>
        /// <param name="requestObj">The request object.</param>
        /// <returns>Source id.</returns>
        public async Task<AmazonHttpResponse<SetupSourceResponse>> SetupSource(SetupSourceRequest requestObj)
        {
            var url = await GetAccountUrl("source").ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Post, url);
            // The request object is serialized as-is. A null requestObj is not checked here.
            request.Content = AddJsonObjectContent(requestObj);

            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                return await response.TryReadAsAmazonResponseAsync<SetupSourceResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the information about the user's Amazon Drive subscriptions including cancelled subscriptions. 
        /// </summary>
        /// <returns>A <see cref="GetSubscriptionsResponse"/> object which contains the user's Amazon Drive subscriptions information.</returns>
        public async Task<AmazonHttpResponse<GetSubscriptionsResponse>> GetSubscriptions()
        {
            // The query string goes in as part of the path, so GetAccountUrl only prefixes it with
            // a slash and keeps the query intact.
            var path = "subscriptions?include=CANCELLED_SUBSCRIPTIONS";

            var url = await GetAccountUrl(path).ConfigureAwait(false);
            var request = CreateRequest(HttpMethod.Get, url);
            using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                return await response.TryReadAsAmazonResponseAsync<GetSubscriptionsResponse>().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the account path. /account/{user based url}
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Formatted url.</returns>
        private async Task<string> GetAccountUrl(string path)
        {
            // Adding a leading slash here means callers can pass "usage" or "/usage". Either way
            // the result becomes "account/usage". A null or empty path yields just "account".
            if (!string.IsNullOrEmpty(path) && !path.StartsWith("/", StringComparison.Ordinal))
            {
                path = "/" + path;
            }

            return await GetMetadataUrl("account" + path).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a list of all changes that have occurred since the checkpoint specified within the request.
        /// </summary>
        /// <param name="onNext">Action to call when a block of changes is available.</param>
        /// <param name="checkpoint">Identifies the start of the list of changes being requested.
        /// If no checkpoint is supplied, the service will generate one that identifies the first change.</param>
        /// <param name="continueToEnd">Determines whether to continue polling getChanges until reaching''' the last change.</param>
        /// <param name="limit">The maximum total number of nodes to retrieve.
        ///     If not specified, the value defaults to 1000.This value is ignored when includePurged is true.</param>
        /// <param name="chunkSize">The maximum number of nodes returned by each call to <see cref="CloudDriveService.GetChanges(Action{AmazonHttpResponse{GetChangesResponse}}, string, bool, int?, int?, int?, bool?)"/>.
        ///     If not specified, the value defaults to 200 and can be at most 1000.
        ///     This value is ignored when includePurged is true.</param>
        /// <param name="maxNodes">The maximum multiplication factor for which getChanges will return deleted nodes.</param>
        /// <param name="includePurged">When set to true the service will ignore the checkpoint and include all purged nodes.</param>
        /// <remarks>The max(parent changeTime | purgeTime) &lt;= max(changes purgeTime | max folder changeTime).
        /// Under certain cases the parents may have a changeTime which is larger than any of the returned child.The changeTime is actually the upload synchronization time, meaning if the child was uploaded on its changeTime, it's parent wouldn't have finish any tree synchronization and the parents change time would have been the changeTime of the other changes, which are not child of this folder
        /// </remarks>
        /// <returns>Change list object which contains documents.</returns>
        [PublicAPI]
        public async Task GetChanges(
            [NotNull] Action<AmazonHttpResponse<GetChangesResponse>> onNext,
            [CanBeNull] string checkpoint = null,
            bool continueToEnd = false,
            int? limit = null,
            int? chunkSize = null,
            int? maxNodes = null,
            bool? includePurged = null
        )
        {
            // The check is done up front because onNext is otherwise called only from inside the
            // checkpoint-store wrapper, which would fail later with a less useful error.
            if (onNext == null)
            {
                throw new ArgumentNullException(nameof(onNext));
            }

            // A whitespace-only checkpoint is treated the same as a missing one.
            if (string.IsNullOrWhiteSpace(checkpoint))
            {
                // Create a checkpoint based on some arbitrary past date
                var dateTime = new DateTime(2000, 1, 1);
                // This produces the tick count as a decimal string, not a checkpoint issued by the
                // service. The conversion uses the local time zone, because the DateTime has an
                // unspecified kind.
                checkpoint = dateTime.ToUniversalTime().Ticks.ToString();
            }

            // Limit the number of checkpoints we keep to prevent leaking memory
            var lastCheckpoints = new LimitList<string>(_appSettings.CloudDriveGetChangesCheckpointMaxCount);

            Action<AmazonHttpResponse<GetChangesResponse>> onNextWithCheckpointStore = (r) =>
            {
                // A response without data or without a checkpoint is still forwarded to onNext. It
                // just gives no resume point.
                if (r.Data?.Checkpoint != null)
                {
                    // With very large file systems, the API will return checkpoints that contain very large base64-encoded binary data in the auth-token field, and can grow infinitely as more and more files are added.
                    // We cannot allow checkpoints that are very large because it will cause memory overflows in this service, because we keep a number of last checkpoints.
                    if (r.Data.Checkpoint.Length <= _appSettings.CloudDriveGetChangesCheckpointMaxSizeInBytes)
                    {
                        var lastCheckpoint = r.Data.Checkpoint;
                        _logger.Debug("getChanges checkpoint {0}", lastCheckpoint);
                        lastCheckpoints.Add(lastCheckpoint);
                    }
                }

                // The checkpoint is stored before onNext runs, so a caller that throws here still
                // leaves a resume point behind.
                onNext(r);
            };

            // Each pass resumes from the newest checkpoint stored during the previous pass. When
            // continueToEnd is false the loop body runs exactly once. When it is true, nothing in
            // this method ever ends the loop, so it keeps polling until the task faults.
            do
            {
                await GetChanges(onNextWithCheckpointStore, checkpoint, limit, chunkSize, maxNodes, includePurged).ConfigureAwait(false);

                if (lastCheckpoints.Count > 0)
                {
                    // Pop takes the most recently stored checkpoint. If every checkpoint in the
                    // pass was over the size cap, nothing was stored and the next pass repeats the
                    // previous checkpoint.
                    checkpoint = lastCheckpoints.Pop();
                }

				// Clearing here means the list only ever holds checkpoints from the current pass,
				// so its size stays bounded by one pass plus the LimitList cap.
				lastCheckpoints.Clear();

            } while (continueToEnd);
        }

        /// <summary>
        /// Gets a list of all changes that have occurred since the checkpoint specified within the request.
        /// </summary>
        /// <param name="onNext">Action to call when a block of changes is available.</param>
        /// <param name="checkpoint">Identifies the start of the list of changes being requested.
        /// If no checkpoint is supplied, the service will generate one that identifies the first change.</param>
        /// <param name="limit">The maximum total number of nodes to retrieve.
        /// If not specified, the value defaults to 1000.This value is ignored when includePurged is true.</param>
        /// <param name="chunkSize">The maximum number of nodes returned by each call to <see cref="CloudDriveService.GetChanges(Action{AmazonHttpResponse{GetChangesResponse}}, string, bool, int?, int?, int?, bool?)"/>.
        /// If not specified, the value defaults to 200 and can be at most 1000.
        /// This value is ignored when includePurged is true.</param>
        /// <param name="maxNodes">The maximum multiplication factor for which getChanges will return deleted nodes.</param>
        /// <param name="includePurged">When set to true the service will ignore the checkpoint and include all purged nodes.</param>
        /// <remarks>The max(parent changeTime | purgeTime) &lt;= max(changes purgeTime | max folder changeTime).
        /// Under certain cases the parents may have a changeTime which is larger than any of the returned child.The changeTime is actually the upload synchronization time, meaning if the child was uploaded on its changeTime, it's parent wouldn't have finish any tree synchronization and the parents change time would have been the changeTime of the other changes, which are not child of this folder
        /// </remarks>
        /// <returns>Change list object which contains documents.</returns>
        [PublicAPI]
        public async Task GetChanges(
            [NotNull] Action<AmazonHttpResponse<GetChangesResponse>> onNext,
            [CanBeNull] string checkpoint = null,
            int? limit = null,
            int? chunkSize = null,
            int? maxNodes = null,
            bool? includePurged = null
        )
        {
            // When includePurged is null, the query value is an empty string. Otherwise it is
            // "True" or "False", from bool.ToString. The same flag is also sent in the body below.
            var url = await GetAccountUrl("changes?includePurged="+includePurged).ConfigureAwait(false);

            var content = new GetChangesRequest
            {
                Checkpoint = checkpoint,
            };

            if (limit != null)
            {
                // Zero passes both this check and the chunkSize and maxNodes checks below, even
                // though the messages say "positive".
                if (limit.Value < 0)
                {
                    throw new ArgumentOutOfRangeException("limit", limit, "Limit must be a positive number.");
                }
                content.Limit = limit;
            }

            if (chunkSize != null)
            {
                if (chunkSize.Value < 0)
                {
                    throw new ArgumentOutOfRangeException("chunkSize", chunkSize, "Chunksize must be a positive number.");
                } else if (chunkSize.Value > 1000)
                {
                    throw new ArgumentOutOfRangeException("chunkSize", chunkSize, "Chunksize must be less than 1000.");
                }

                content.ChunkSize = chunkSize;
            }

            if (maxNodes != null)
            {
                if (maxNodes.Value < 0)
                {
                    throw new ArgumentOutOfRangeException("maxNodes", maxNodes, "MaxNodes must be a positive number.");
                }
                else if (maxNodes.Value > 100)
                {
                    throw new ArgumentOutOfRangeException("maxNodes", maxNodes, "MaxNodes must be less than 100.");
                }
                content.MaxNodes = maxNodes;
            }

            // A null includePurged leaves the property unset in the JSON body, so any default
            // comes from the service.
            if (includePurged != null)
            {
                content.IncludePurged = includePurged;
            }


            var request = CreateRequest(HttpMethod.Post, url);
            request.Content = AddJsonObjectContent(content);

            // we can never dispose this response because this service method is designed to be called with continueToEnd == true
            // and this will internally recurse, returning the final response and ignoring all intermediate ones, which will not be disposed
            var response = await Client.SendAsync(request).ConfigureAwait(false);
            // The response is read even when the call fails. onNext receives it either way, and
            // then no recursion happens because Data is null.
            var responseObject = await response.TryReadAsAmazonResponseAsync<GetChangesResponse>().ConfigureAwait(false);

            onNext(responseObject);

			// There are more changes!  recurse with new checkpoint.
            if (responseObject.Data != null && 
                responseObject.Data.Checkpoint != null && responseObject.Data.Checkpoint != checkpoint &&
                responseObject.Data.End.HasValue && !responseObject.Data.End.Value)
            {
                // Each further page adds one level of await, so a long change list means deep
                // nesting, one response per level.
                await GetChanges(
                    onNext,
                    responseObject.Data.Checkpoint,
                    limit, chunkSize,
                    maxNodes,
                    includePurged
                );
            }
        }

    }
}
