/*
 * Pairs a close action with the preferences view model. The two-argument constructor rejects a
 * null view model. The parameterless one leaves CloseAction at its default value and the view
 * model null, and both properties stay publicly settable.
 */
using System;
using Amazon.CloudDrive.UI.PreferencesWindow;

namespace Amazon.CloudDrive.UI.Intents
{
    public class PreferencesActionIntent : UserIntentEvent
    {
        public PreferencesActionIntent()
        {
        }

        public PreferencesActionIntent(CloseAction action, PreferencesViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            CloseAction = action;
            PreferencesViewModel = viewModel;
        }

        public CloseAction CloseAction { get; set; }
        public PreferencesViewModel PreferencesViewModel { get; set; }
    }
}
