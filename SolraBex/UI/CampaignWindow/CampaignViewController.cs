/*
 * Controller whose view is a CampaignView built from the given view model; View returns it already
 * typed, so callers can call LoadRequest on it directly.
 */
using System;
using AppKit;
using Amazon.CloudDrive.UI.CampaignWindow;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class CampaignViewController : NSViewController
    {
		public CampaignViewController([NotNull]CampaignViewModel viewModel)
	    {
		    if (viewModel == null)
		    {
			    throw new ArgumentNullException(nameof(viewModel));
		    }
		    base.View = new CampaignView(viewModel);

		    Initialize();
	    }

	    protected void Initialize()
	    {

	    }

	    public new CampaignView View => (CampaignView)base.View;
    }
}
