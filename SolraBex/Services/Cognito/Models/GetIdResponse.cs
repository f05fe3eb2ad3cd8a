/*
 * Reply to GetId, carrying the identity id that GetCredentialsForIdentity needs.
 */
namespace Amazon.CloudDrive.Services.Cognito.Models
{
    public class GetIdResponse : CognitoIdentityResponse
    {
        public string IdentityId { get; set; }
    }
}
