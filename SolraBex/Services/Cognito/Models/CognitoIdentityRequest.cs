/*
 * Base for Cognito requests; Target gives the X-Amz-Target value naming the operation.
 */
namespace Amazon.CloudDrive.Services.Cognito.Models
{
    public abstract class CognitoIdentityRequest
    {
        public abstract string Target { get; }
    }
}
