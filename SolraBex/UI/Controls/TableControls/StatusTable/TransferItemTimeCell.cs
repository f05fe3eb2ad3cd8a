/*
 * Shows a transfer's remaining time as short text, refreshed by a property-change handler.
 */
using Amazon.CloudDrive.Helpers;
using AppKit;
using System;
using System.ComponentModel;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
	public class TransferItemTimeCell : TextLabelCell
	{
		public TransferItemTimeCell() : base(null)
		{
		}

		/// <summary>
		/// Refreshes on every property change, since PropertyName is not checked; throws for null
		/// arguments or a sender that is not a TransferItem, and posts the text update to the main
		/// thread without waiting.
		/// </summary>
		public void UpdateRemainingTime(object sender, PropertyChangedEventArgs e)
		{
			if(sender == null) { throw new ArgumentNullException(nameof(sender), "[NullGuard] sender is null."); }
			if(e == null) { throw new ArgumentNullException(nameof(e), "[NullGuard] e is null."); }

			if (!(sender is TransferItem transferItem))
			{
				throw new ArgumentException("sender object is not of type TransferItem");
			}

			BeginInvokeOnMainThread(() =>
			{
				StringValue = transferItem.RemainingTimeInSeconds.ToRemainingShortString();
			});
		}
	}
}
