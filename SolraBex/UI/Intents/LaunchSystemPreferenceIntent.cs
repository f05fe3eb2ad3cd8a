/*
 * Intent carrying a URL path, which may be null, for launching a system preference; UrlPath is set
 * only by the constructor.
 */
using Amazon.CloudDrive.Services.Events;
using NullGuard;

namespace Amazon.CloudDrive.UI.Intents
{
    public class LaunchSystemPreferenceIntent : UserIntentEvent
    {
        public LaunchSystemPreferenceIntent([AllowNull]string urlPath)
        {
            UrlPath = urlPath;
        }

        public string UrlPath { get; private set; }

    }
}
