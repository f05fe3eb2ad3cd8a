/*
 * Makes a new UpsellView its view, rejecting a null view model, and exposes it through a typed
 * View property.
 */
using AppKit;
using Foundation;
using NullGuard;
using System;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    [Register("UpsellViewController")]
    public class UpsellViewController : NSViewController
    {
        public UpsellViewController(
            [AllowNull]UpsellWindowViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel", "[NullGuard] viewModel is null.");
            }

            base.View = new UpsellView(viewModel);
        }

        /// <summary>
        /// Hides the base View, returning it cast to UpsellView so callers can call LoadRequest.
        /// </summary>
        public new UpsellView View => (UpsellView)base.View;
    }
}
