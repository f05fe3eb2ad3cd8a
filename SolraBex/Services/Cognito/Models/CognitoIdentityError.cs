/*
 * Error fields from the service. Json.NET matches names ignoring case, so JSON "__type" binds to
 * __Type.
 */
namespace Amazon.CloudDrive.Services.Cognito.Models
{
    public class CognitoIdentityError
    {
        public int StatusCode { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }

        public string Type { get; set; }

        public string __Type { get; set; }
    }
}
