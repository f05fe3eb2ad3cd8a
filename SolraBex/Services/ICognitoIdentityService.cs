/*
 * Wraps the two Cognito identity calls: getting an identity id, then getting credentials for that
 * identity.
 */
using System.Threading.Tasks;
 using Amazon.CloudDrive.Services.Cognito.Models;

namespace Amazon.CloudDrive.Services
{
    public interface ICognitoIdentityService
    {
        Task<GetIdResponse> GetIdAsync(GetIdRequest request);

        Task<GetCredentialsForIdentityResponse> GetCredentialsForIdentityAsync(GetCredentialsForIdentityRequest request);
    }
}
