/*
 * Reply to GetCredentialsForIdentity, holding the identity id and its temporary credentials.
 */
namespace Amazon.CloudDrive.Services.Cognito.Models
{
    public class GetCredentialsForIdentityResponse : CognitoIdentityResponse
    {
        public CognitoIdentityCredentials Credentials { get; set; }

        public string IdentityId { get; set; }
    }
}
