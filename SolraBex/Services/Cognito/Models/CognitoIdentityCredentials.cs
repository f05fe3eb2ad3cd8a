/*
 * Temporary credentials returned for an identity. The using alias binds Expiration to the
 * converter in Amazon.CloudDrive.Helpers when JSON is read.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Newtonsoft.Json;
using UnixDateTimeConverter = Amazon.CloudDrive.Helpers.UnixDateTimeConverter;

namespace Amazon.CloudDrive.Services.Cognito.Models
{
    public class CognitoIdentityCredentials
    {
        public string AccessKeyId { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTimeOffset Expiration { get; set; }

        public string SecretKey { get; set; }

        public string SessionToken { get; set; }
    }
}
