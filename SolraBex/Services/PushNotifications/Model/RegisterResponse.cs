/*
 * Registration result giving the client id, broker URL and topic that PushNotificationService uses
 * to connect and subscribe.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.PushNotifications.Model
{
    [ExcludeFromCodeCoverage]
    public class RegisterResponse
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }
        
        [JsonProperty("expiration")]
        public DateTimeOffset Expiration { get; set; }
        
        [JsonProperty("requestUrl")]
        public string RequestUrl { get; set; }
        
        [JsonProperty("topic")]
        public string Topic { get; set; }

        /// <summary>
        /// Compares instants, so offsets do not matter; true only once the current time is strictly
        /// past Expiration.
        /// </summary>
        public bool IsExpired => DateTimeOffset.Now > Expiration;
    }
}
