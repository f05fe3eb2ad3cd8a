/*
 * Carries the window source and the selective sync view model. The two-argument constructor checks
 * only the view model for null and takes any source value. The parameterless constructor leaves
 * both properties at their defaults, so the view model can be null there. Both properties stay
 * publicly settable.
 */
using System;
using Amazon.CloudDrive.UI.SelectiveSync;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ShowSelectiveSyncWindowIntent : UserIntentEvent
    {
        public ShowSelectiveSyncWindowIntent()
        {
        }

        public ShowSelectiveSyncWindowIntent(
            SelectiveSyncWindowSource source,
            SelectiveSyncWindowViewModel selectiveSyncWindowViewModel)
        {
            if (selectiveSyncWindowViewModel == null)
            {
                throw new ArgumentNullException(nameof(selectiveSyncWindowViewModel));
            }

            Source = source;
            SelectiveSyncWindowViewModel = selectiveSyncWindowViewModel;
        }

        public SelectiveSyncWindowSource Source { get; set; }
        public SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel { get; set; }
    }
}
