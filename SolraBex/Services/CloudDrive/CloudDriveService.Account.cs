/*
 * Account calls of the cloud drive service: each method awaits GetAccountUrl with a path segment,
 * builds a request with CreateRequest, sends it through Client and converts the reply with
 * TryReadAsAmazonResponseAsync. The awaits use ConfigureAwait(false), so continuations are not
 * sent back to the caller's synchronization context. Only SetupAccount sends a body, and only
 * GetQuota adds a query string; the other calls are plain GETs that differ only in segment and
 * response type.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Newtonsoft.Json;
using Splat;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// SDK implementation of CloudDrive
    /// </summary>
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsProvider, IDisposable
    {
        #region Public methods

        #region Account methods

        /// <summary>  
        /// User first time sign-in setup  
        /// </summary>        
        public async Task<AmazonHttpResponse> SetupAccount()
        {
            // The setup step posts a fixed body marking the account ACTIVE and accepting
            // terms-of-use version 1.0.0; AddJsonObjectContent builds the content from the
            // anonymous object.
            var url = await GetAccountUrl("setup").ConfigureAwait(continueOnCapturedContext: false);
            var request = this.CreateRequest(HttpMethod.Post, url);
            request.Content = this.AddJsonObjectContent(new { termsOfUse = "1.0.0", status = "ACTIVE" });
            var response = await Client.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            // The non-generic reader is used because setup reads no typed payload, unlike the
            // other account calls.
            return await response.TryReadAsAmazonResponseAsync().ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>  
        ///   Returns the user's account information
        /// </summary>        
        public async Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo()
        {
            // Only this call passes request properties, tagging the request with a MethodName; the
            // other account calls use the CreateRequest overload without them.
            var requestProperties = new AmazonHttpRequestProperties
            {
                MethodName = "GetAccountInfo",
            };
            var url = await GetAccountUrl("info").ConfigureAwait(continueOnCapturedContext: false);
            var request = this.CreateRequest(HttpMethod.Get, url, requestProperties);
            var response = await Client.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            return await response.TryReadAsAmazonResponseAsync<GetAccountInfoResponse>().ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>  
        /// GetPreferences  
        /// </summary>        
        public async Task<AmazonHttpResponse<GetPreferencesResponse>> GetPreferences()
        {
            var url = await GetAccountUrl("preferences").ConfigureAwait(continueOnCapturedContext: false);
            var request = this.CreateRequest(HttpMethod.Get, url);
            var response = await Client.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            return await response.TryReadAsAmazonResponseAsync<GetPreferencesResponse>().ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>  
        /// GetQuota  
        /// </summary>        
        /// <param name="includeFamilyBenefit">if true, quota for the family is also returned if family plan benefiits are enabled and the account is a family account</param>
        public async Task<AmazonHttpResponse<GetQuotaResponse>> GetQuota(bool includeFamilyBenefit = false)
        {
            var url = await GetAccountUrl("quota").ConfigureAwait(continueOnCapturedContext: false);
            // Formatting a bool gives "True" or "False", so the default call produces
            // "quota?includeFamilyBenefit=False" after the account URL; the query is appended with
            // "?" directly to whatever GetAccountUrl returned.
            url += String.Format("?includeFamilyBenefit={0}", includeFamilyBenefit);
            var request = this.CreateRequest(HttpMethod.Get, url);
            var response = await Client.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            return await response.TryReadAsAmazonResponseAsync<GetQuotaResponse>().ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>  
        /// GetUsage  
        /// </summary>        
        public async Task<AmazonHttpResponse<GetUsageResponse>> GetUsage()
        {
            // Usage follows the same GET pattern as preferences, differing only in segment and
            // response type.
            var url = await GetAccountUrl("usage").ConfigureAwait(continueOnCapturedContext: false);
            var request = this.CreateRequest(HttpMethod.Get, url);
            var response = await Client.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            return await response.TryReadAsAmazonResponseAsync<GetUsageResponse>().ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion
        #endregion
    }
}
