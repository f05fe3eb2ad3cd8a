/*
 * Builds the overlay shown for drag and drop: a coloured background, a bold centred title and a
 * choose-folder option view bound to the view model's option. Layout uses Auto Layout constraints
 * with 20 points of padding. Dispose disposes and detaches every subview.
 */
using System;
using AppKit;
using Amazon.CloudDrive.UI.DragDrop;
using Foundation;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Helpers;
using CoreGraphics;

namespace Amazon.CloudDrive.UI.DriveWindow.DragDrop
{
	public class DragDropOverlayView : NSView
	{
		/// <summary>
		/// Supplies the choose-folder option that the option view is bound to.
		/// </summary>
		DragDropViewModel _viewModel;

		public DragDropOverlayView(DragDropViewModel viewModel)
		{
			if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));

			_viewModel = viewModel;

			Initialize();
		}

		private void Initialize()
		{
			this.SetBackgroundColor(UIExtensions.OverlayBackground);
			// Disabled because this view is positioned by constraints, so the container has to add
			// them.
			TranslatesAutoresizingMaskIntoConstraints = false;

			// Non-editable, borderless and with a clear background, the text field works as a
			// plain label.
			var skyDriveSimplelogo = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_dragdrop_title,
				Alignment = NSTextAlignment.Center,
				Editable = false,
				TextColor = UIExtensions.OverlayTextColor,
				BackgroundColor = NSColor.Clear,
				Bordered = false,
				Font = NSFont.BoldSystemFontOfSize(30)
			};

			// The option view gets a normal image, an active image and a caption; the final text
			// argument is empty.
			var chooseFolderOption = new StaticDragDropOptionView(_viewModel.ChooseFolderOption, Images.Assets[ImageType.DragDropChooseFolder], Images.Assets[ImageType.DragDropChooseFolderActive], Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_dragdrop_choosefolder, "");
			var separatorLine = new NSView { TranslatesAutoresizingMaskIntoConstraints = false };
			separatorLine.SetBackgroundColor(UIExtensions.OverlayTextColor);

			// Both views are added before the constraints are created, because constraints between
			// views need a shared ancestor.
			AddSubview(chooseFolderOption);
			AddSubview(skyDriveSimplelogo);

			// Right and bottom constraints use -constant so they inset; for example, the title's
			// top is this view's top plus 20, and the option's top is the title's bottom plus 20.
			var constant = 20;
			var viewConstraints = new[]
			{
				// title pinned to the top, left and right with padding
				NSLayoutConstraint.Create(skyDriveSimplelogo, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, constant),
				NSLayoutConstraint.Create(skyDriveSimplelogo, NSLayoutAttribute.Left, NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, 1, constant),
				NSLayoutConstraint.Create(skyDriveSimplelogo, NSLayoutAttribute.Right, NSLayoutRelation.Equal, this, NSLayoutAttribute.Right, 1, -constant),

				// folder option below the title, filling the remaining space with padding
				NSLayoutConstraint.Create(chooseFolderOption, NSLayoutAttribute.Top, NSLayoutRelation.Equal, skyDriveSimplelogo, NSLayoutAttribute.Bottom, 1, constant),
				NSLayoutConstraint.Create(chooseFolderOption, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, -constant),
				NSLayoutConstraint.Create(chooseFolderOption, NSLayoutAttribute.Right, NSLayoutRelation.Equal, this, NSLayoutAttribute.Right, 1, -constant),
				NSLayoutConstraint.Create(chooseFolderOption, NSLayoutAttribute.Left, NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, 1, constant),
			};

			AddConstraints(viewConstraints);

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Dispose all subviews and detach them from this view.
				foreach (var view in this.Subviews)
					view.Dispose();

				// Detaches the subviews once each one has been disposed.
				this.RemoveAllSubviews();
			}
			base.Dispose(disposing);
		}
	}
}
