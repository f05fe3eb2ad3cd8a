/*
 * Binds the shared transfer row to the global download state for the status popup, so the icon,
 * status text, summary and commands all come from the base row and its view model; the constructor
 * only adds a null check on the identifier.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.StatusPopup.Views;

namespace Amazon.CloudDrive.UI.StatusPopup.Widgets
{
    /// <summary>
    /// Adds nothing beyond the base row; all download rendering is inherited.
    /// </summary>
    public class DownloadStateRowView : TransferStateRowView<IGlobalDownloadTransferState>
    {
        public DownloadStateRowView(string identifier) : base(identifier)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier), "[NullGuard] identifier is null.");
            }
        }
    }
}
