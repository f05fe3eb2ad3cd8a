/*
 * Storyboard segue that replaces the source window's content view controller with the destination
 * instead of presenting it on top, then detaches the source controller.
 */
using System;
using AppKit;
using Foundation;
using Serilog;

namespace Amazon.CloudDrive.UI.Utilities
{
	/// <summary>
	/// Registered under this name so storyboards can refer to the class.
	/// </summary>
	[Register("ReplaceViewSegue")]
	public class ReplaceViewSegue : NSStoryboardSegue
	{
		public ReplaceViewSegue()
		{
		}

		public ReplaceViewSegue(string identifier, NSObject sourceController, NSObject destinationController)
			: base(identifier, sourceController, destinationController)
		{
			if (identifier == null)
			{
				throw new ArgumentNullException(nameof(identifier));
			}

			if (sourceController == null)
			{
				throw new ArgumentNullException(nameof(sourceController));
			}

			if (destinationController == null)
			{
				throw new ArgumentNullException(nameof(destinationController));
			}
		}

		public ReplaceViewSegue(IntPtr handle)
			: base(handle)
		{
		}

		public ReplaceViewSegue(NSObjectFlag x) : base(x)
		{
			if (x == null)
			{
				throw new ArgumentNullException(nameof(x));
			}
		}

		public override void Perform()
		{
			var callingController = SourceController as NSViewController;
			var presentedController = DestinationController as NSViewController;

			// Both ends must be view controllers; otherwise the failure is reported and the segue
			// does nothing.
			if (callingController == null || presentedController == null)
			{
				System.Assume.ShouldNotHappen("ReplaceViewSegue failed!");
				return;
			}

			// The window is reached through the source controller's view, so the swap has to
			// happen before the source is removed.
			callingController.View.Window.ContentViewController = presentedController;
			callingController.RemoveFromParentViewController();
		}
	}
}
