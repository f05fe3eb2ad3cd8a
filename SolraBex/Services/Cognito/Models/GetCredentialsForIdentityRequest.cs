/*
 * Body of the GetCredentialsForIdentity call, serialized with its declared property names.
 * CognitoIdentityService rejects it if IdentityId is null or empty.
 */
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.Cognito.Models
{
    public class GetCredentialsForIdentityRequest : CognitoIdentityRequest
    {
        public string CustomRoleArn { get; set; }

        public string IdentityId { get; set; }

        public Dictionary<string, string> Logins { get; set; }

        public override string Target => "AWSCognitoIdentityService.GetCredentialsForIdentity";
    }
}
