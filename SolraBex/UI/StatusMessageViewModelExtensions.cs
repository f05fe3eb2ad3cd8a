using Amazon.CloudDrive.Resources;
using NullGuard;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// Although extensions, this class includes method to help with CloudDrive status window message text.
    /// This helps both status and problems UI TableViews comprise the correct text for display, at a lower level.
    /// We want to provide AX friendly labels.
    /// </summary>
    public static class StatusMessageViewModelExtensions
    {
        /// <summary>
        /// Appends the error text after a separator only when ShowErroredItemsString is set. Null
        /// input gives null.
        /// </summary>
        [CanBeNull]
        public static string BuildCombinedStatusMessageString([NullGuard(ValidationFlags.Arguments)] this TransferMessageViewModel viewModel)
        {
            if (viewModel != null)
            {
                if (viewModel.ShowErroredItemsString)
                {
                    return $"{viewModel.StatusMessageString}{Strings.clouddrive_desktop_statuswindow_transferingmessage_separator} {viewModel.ErroredItemsString}";
                }
                return viewModel.StatusMessageString;
            }
            return null;
        }
    }
}
