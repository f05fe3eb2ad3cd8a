/*
 * Opens the URL carried by a launch-system-preference intent through the shared workspace; an
 * intent that is null or has a null UrlPath is ignored.
 */
using AppKit;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Foundation;

namespace Amazon.CloudDrive.UI.IntentHandler
{
    public class LaunchSystemPreferenceIntentHandler : IntentEventHandler<LaunchSystemPreferenceIntent>
    {
        protected override void Execute(LaunchSystemPreferenceIntent value)
        {
            if (value?.UrlPath == null)
            {
                return;
            }
            
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(value.UrlPath));
        }
    }
}
