/*
 * Calls the Cognito Identity GetId and GetCredentialsForIdentity operations over one HttpClient,
 * using the AWS JSON protocol. Each public method first checks for disposal and for its one
 * required field. It then passes the request to SendAsync, which builds a new POST with
 * CreateRequest, sends it, and lets CognitoIdentityResponse.ParseAsync read the reply. The
 * request's Target, sent in the X-Amz-Target header, chooses the operation, and the body is the
 * request object serialized with shared settings.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Cognito.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Amazon.CloudDrive.Services.Cognito
{
    public class CognitoIdentityService : ICognitoIdentityService
    {
        #region readonly

        private readonly HttpClient _client;

        #endregion

        #region private fields

        private bool _disposed;

        #endregion

        #region constants

        private const string TargetHeaderName = "X-Amz-Target";
        private const string AmazonJsonContentType = "application/x-amz-json-1.1";
        private const string USEastEndpoint = "https://cognito-identity.us-east-1.amazonaws.com";

        #endregion

        #region static fields

        /// <summary>
        /// Shared by every instance; the default contract resolver writes property names exactly as
        /// declared, e.g. IdentityPoolId, with no camel-casing.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = CreateSerializerSettings();

        #endregion

        #region ctor

        public CognitoIdentityService(HttpClient client)
        {
            // The service takes ownership of this client: Dispose also disposes it.
            _client = client;
        }

        #endregion

        #region implementation of ICognitoIdentityService

        public Task<GetIdResponse> GetIdAsync(GetIdRequest request)
        {
            ThrowIfDisposed();
            // Disposal is checked before validation, so a disposed service throws
            // ObjectDisposedException even for an invalid request.
            Require.IsNotNullOrEmpty(request.IdentityPoolId, $"{nameof(request)}.{nameof(request.IdentityPoolId)}");
            return SendAsync<GetIdRequest, GetIdResponse>(request);
        }

        public Task<GetCredentialsForIdentityResponse> GetCredentialsForIdentityAsync(GetCredentialsForIdentityRequest request)
        {
            ThrowIfDisposed();
            Require.IsNotNullOrEmpty(request.IdentityId, $"{nameof(request)}.{nameof(request.IdentityId)}");
            return SendAsync<GetCredentialsForIdentityRequest, GetCredentialsForIdentityResponse>(request);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Nothing here inspects the status code; every reply, success or error, goes to
        /// ParseAsync.
        /// </summary>
        private async Task<TResponse> SendAsync<TRequest, TResponse>(TRequest request)
            where TRequest : CognitoIdentityRequest
            where TResponse : CognitoIdentityResponse, new()
        {
            // A new message is built per call because an HttpRequestMessage cannot be sent twice.
            HttpRequestMessage requestMessage = CreateRequest(request);

            HttpResponseMessage response = await _client.SendAsync(requestMessage).ConfigureAwait(false);
            return await CognitoIdentityResponse.ParseAsync<TResponse>(response).ConfigureAwait(false);
        }

        private static HttpRequestMessage CreateRequest(CognitoIdentityRequest request)
        {
            var requestContent = JsonConvert.SerializeObject(request, SerializerSettings);
            var content = new StringContent(requestContent, Encoding.UTF8, AmazonJsonContentType);

            // Every operation posts to the same root URL of the us-east-1 endpoint; only the
            // header and body differ.
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, USEastEndpoint);
            requestMessage.Headers.Add(TargetHeaderName, request.Target);
            requestMessage.Content = content;

            return requestMessage;
        }

        private static JsonSerializerSettings CreateSerializerSettings()
        {
            return new JsonSerializerSettings { ContractResolver = new DefaultContractResolver() };
        }

        #endregion
        
        #region implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed flag makes repeat calls do nothing; with disposing false, only the flag is
        /// set and the client is left undisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _client?.Dispose();
                }
                _disposed = true;
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(CognitoIdentityService));
            }
        }

        #endregion
    }
}
