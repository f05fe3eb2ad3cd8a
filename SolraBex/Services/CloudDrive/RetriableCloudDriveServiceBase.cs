using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public abstract partial class RetriableCloudDriveServiceBase :
        RetriableService<IBaseHttpResponse>
    {
        private readonly INetworkDetector _network;
        private readonly IAppSettings _appSettings;

        private const int ServerSideErrorStatusCode = 500;
        private const int ServerSideErrorStatusCodeEnd = 599;
        private const int BackOffStatusCode = 429;
        private const int LocalTimeoutStatusCode = 708;
        private const int LocalNoContentStatusCode = 701;
        private const int LocalNoNetworkStatusCode = 702;
        private const int LocalErrorStatusCode = 700;

        public override bool ExceptionShouldBeBackedOff(Exception e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            // The exception is passed in as the response itself, so a wrapped 503 is retried
            // exactly like a returned 503.
            if (e is AmazonHttpResponseException amazonHttpResponse)
            {
                return ResponseShouldBeBackedOff(amazonHttpResponse);
            }

            return base.ExceptionShouldBeBackedOff(e);
        }

        [ExcludeFromCodeCoverage]
        public override T GetMaxRetriesExceededResponse<T>(int retries)
        {
            // Example: retries = 5 gives the details "Retried 5 times and failed each time." Code
            // 700 is not in the back-off list, so this response is not retried again.
            return new T
            {
                StatusCode = (HttpStatusCode) LocalErrorStatusCode,
                Error = "Max Retries Exceeded",
                ErrorType = "MAX_RETRIES_EXCEEDED",
                ErrorDetails = $"Retried {retries} times and failed each time.",
            };

        }


        [CanBeNull]
        [ExcludeFromCodeCoverage]
        public override async Task<T> GetNetworkErrorIfOneOccurs<T>()
        {
            // Waits at most the configured number of seconds for connectivity; the returned event
            // says whether the network was available by then.
            var networkEvent =
                await _network
                    .WaitUntilNetworkIsAvailable(TimeSpan.FromSeconds(_appSettings
                        .CloudDriveNetworkTimeoutInSeconds))
                    .GetAwaiter();

            if (!networkEvent.IsAvailable)
            {
                return new T
                {
                    StatusCode = (HttpStatusCode) LocalNoNetworkStatusCode,
                    Error = "Network Not Available",
                    ErrorType = "NETWORK_TIMEOUT",
                    ErrorDetails =
                        $"Network was not available when check at {DateTimeOffset.Now}.",
                };
            }

            return default;
        }


        public override bool ResponseShouldBeBackedOff<T>(T response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // A success never backs off, whatever its code.
            if (response.IsSuccessStatusCode)
                return false;

            var intStatusCode = (int) response.StatusCode;
            // Examples: 429, 701, 702 and 708 give true; 503 gives true through the 500–599 range;
            // 404 gives false; 700 gives false, being in neither the list nor the range.
            switch (intStatusCode)
            {
                case BackOffStatusCode:
                case LocalTimeoutStatusCode:
                case LocalNoNetworkStatusCode:
                case LocalNoContentStatusCode:
                    return true;

                default:
                    return (intStatusCode >= ServerSideErrorStatusCode) &&
                           (intStatusCode <= ServerSideErrorStatusCodeEnd);
            }
        }

        public override Exception ConvertResponseToException<T>(T response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            // A null from ToException becomes an InvalidOperationException, so callers never get a
            // null exception.
            return response.ToException() ??
                   throw new InvalidOperationException(
                       nameof(ConvertResponseToException) + " should never return null.");
        }
    }
}
