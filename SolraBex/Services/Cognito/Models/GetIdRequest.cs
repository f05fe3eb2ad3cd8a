/*
 * Body of the GetId call, serialized with its declared property names. CognitoIdentityService
 * rejects it unless IdentityPoolId is non-empty.
 */
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.Cognito.Models
{
    public class GetIdRequest : CognitoIdentityRequest
    {
        public string AccountId { get; set; }

        public string IdentityPoolId { get; set; }

        public Dictionary<string, string> Logins { get; set; }

        public override string Target => "AWSCognitoIdentityService.GetId";
    }
}
