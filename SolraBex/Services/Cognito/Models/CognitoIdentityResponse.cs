/*
 * Turns an HTTP response from the Cognito identity service into a typed result. A failed status
 * has its body read as a CognitoIdentityError, which is stamped with the numeric HTTP status and
 * wrapped in a new T. A successful status has its body deserialized directly as T. IsSuccess is
 * simply whether Error is set.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Cognito.Models
{
    public abstract class CognitoIdentityResponse
    {
        public bool IsSuccess => Error == null;
        public CognitoIdentityError Error { get; set; }

        public static async Task<T> ParseAsync<T>(HttpResponseMessage message)
            where T : CognitoIdentityResponse, new()
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            try
            {
                var data = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!message.IsSuccessStatusCode)
                {
                    var cognitoError = JsonConvert.DeserializeObject<CognitoIdentityError>(data);
                    // The status code comes from the HTTP message rather than the body, so it is
                    // copied in after deserialization.
                    cognitoError.StatusCode = (int)message.StatusCode;

                    return new T {Error = cognitoError};
                } else
                {
                    return JsonConvert.DeserializeObject<T>(data);
                }
            } catch (Exception)
            {
                throw;
            }
        }
    }
}
