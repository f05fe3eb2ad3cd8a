/*
 * Body sent to register for push notifications, with the token under "accessToken".
 */
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.PushNotifications.Model
{
    public class RegisterRequest
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
