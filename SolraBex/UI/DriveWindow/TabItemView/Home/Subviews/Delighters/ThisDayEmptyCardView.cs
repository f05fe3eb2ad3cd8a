/*
 * Draws the empty state for the "this day" card: a rounded, shadowed panel with an illustration, a
 * drag-and-drop prompt, and a row made of a hyperlink-style browse button and a short caption. The
 * constructor builds and lays out all subviews once. Refresh supplies the card size, which
 * IntrinsicContentSize reports, and binds clicks on the browse button to a command. Until Refresh
 * runs, the reported size is zero and the button has no subscription. Dispose releases the
 * subscription and the subviews.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using AppKit;
using CoreGraphics;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Utilities;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.Delighters
{
	public class ThisDayEmptyCardView : RoundedNSView
	{
		#region Constructor
		
		public ThisDayEmptyCardView()
		{
			Initialize();
		}
		
		#endregion Constructor

		#region Exposed Methods
		
		/// <summary>
		/// A null command throws before anything changes, so _cardSize keeps its earlier value.
		/// Each call disposes the previous subscription before making a new one, so after repeated
		/// calls a click runs only the most recent command.
		/// </summary>
		public void Refresh(CGSize cardSize, ICommand browseCommand)
		{
			if (browseCommand == null) { throw new ArgumentNullException(nameof(browseCommand)); }
			
			_cardSize = cardSize;
			
			_browseForBackupScope?.Dispose();
			// Values from the button's observable are moved onto the main-thread scheduler, and
			// the command is then executed with a null parameter.
			_browseForBackupScope = _browseButton.AsObservable().ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => 
	        { 
	        	browseCommand.Execute(null); 
			});			
		}
		
		#endregion Exposed Methods
		
		#region Initialize
		
		private void Initialize()
		{
			// With the autoresizing mask off, the card's size must come from constraints and
			// IntrinsicContentSize.
			TranslatesAutoresizingMaskIntoConstraints = false;
			Identifier = "ThisDayEmptyCardView";
			CornerRadius = LayoutParams.FromLTRB(16f);
			BackgroundColor = UIExtensions.WindowChromeLightColor;
			StrokeWidth = 0.5f;
			// The shadow is assigned to both Shadow and _shadow in one expression so that Dispose
			// can release it later. It has a blur of 8 and a vertical offset of -4.
			Shadow = _shadow = new NSShadow
			{
				ShadowBlurRadius = 8,
				ShadowOffset = new CGSize(0, -4f),
				ShadowColor = UIExtensions.DefaultShadowColor
			};
			
			AddSubviews();
		}
		
		private void AddSubviews()
		{
			_noThisDayIllustration = new NSImageView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_noThisDayIllustration",
				Image = ThisDayEmptyIllustrationIcon,
				ImageScaling = NSImageScale.ProportionallyUpOrDown
			};

			_dragAndDropTextView = new NSTextField
			{
				Font = NSFont.BoldSystemFontOfSize(14f),
				Editable = false,
				Bordered = false,
				Selectable = false,
				BackgroundColor = NSColor.Clear,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_dragAndDropTextView",
				TextColor = UIExtensions.WhiteButtonColor,
				StringValue = Strings.clouddrive_desktop_hometab_emptystate_dragdroptitle
			};
			
			// Font size 12 with no underline makes the link match the 12-point bold caption placed
			// beside it.
			_browseButton = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_hometab_emptystate_browsebuttontitle);
			_browseButton.FontSize = 12;
			_browseButton.TextUnderlineStyle = NSUnderlineStyle.None;
			
			_browseButtonTextView = new NSTextField
			{
				Font = NSFont.BoldSystemFontOfSize(12f),
				Editable = false,
				Bordered = false,
				Selectable = false,
				BackgroundColor = NSColor.Clear,
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_browseButtonTextView",
				TextColor = UIExtensions.WhiteButtonColor,
				StringValue = Strings.clouddrive_desktop_hometab_emptystate_browsetitle
			};
			
			// A horizontal stack with 1-point spacing keeps the link and its caption together as
			// one line, placed at the leading gravity.
			_browseView = new NSStackView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
				Spacing = 1f,
				Identifier = "_browseView",
			};
			
			_browseView.SetViews( new NSView[] { _browseButton, _browseButtonTextView }, NSStackViewGravity.Leading );
			
			AddSubview(_noThisDayIllustration);
			AddSubview(_dragAndDropTextView);
			AddSubview(_browseView);
			
			// The subviews form a vertical chain, all centred horizontally: the 220×79
			// illustration at the top, the prompt 30 points below it, and the browse row 1 point
			// below the prompt. Nothing ties the content to the bottom or sides, so these
			// constraints don't size the card.
			AddConstraints( new []
			{
				NSLayoutConstraint.Create(_noThisDayIllustration, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0), 
				NSLayoutConstraint.Create(_noThisDayIllustration, NSLayoutAttribute.CenterX,    NSLayoutRelation.Equal, this,  NSLayoutAttribute.CenterX,       1, 0), 
				NSLayoutConstraint.Create(_noThisDayIllustration, NSLayoutAttribute.Height,     NSLayoutRelation.Equal, null,  NSLayoutAttribute.NoAttribute,   1,  /* height */ 79), 
				NSLayoutConstraint.Create(_noThisDayIllustration, NSLayoutAttribute.Width,      NSLayoutRelation.Equal, null,  NSLayoutAttribute.NoAttribute,   1,  /* width */ 220), 
				
				NSLayoutConstraint.Create(_dragAndDropTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0), 
				NSLayoutConstraint.Create(_dragAndDropTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _noThisDayIllustration, NSLayoutAttribute.Bottom, 1, 30), 
				
				NSLayoutConstraint.Create(_browseView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0), 
				NSLayoutConstraint.Create(_browseView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _dragAndDropTextView, NSLayoutAttribute.Bottom, 1, 1), 
			});
		}
		
		#endregion Initialize
		
		#region Overrides

		/// <summary>
		/// This is the size last given to Refresh, or 0×0 before the first call.
		/// </summary>
		public override CGSize IntrinsicContentSize => _cardSize;

		#endregion Overrides

		#region IDisposable Support
		
		/// <summary>
		/// Disposal of the subscription and subviews happens only when disposing is true. The
		/// fields are set to null on both paths before base.Dispose runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_shadow?.Dispose();
				_browseForBackupScope?.Dispose();
				_noThisDayIllustration?.Dispose();
				_dragAndDropTextView?.Dispose();
				_browseView?.Dispose();
				_browseButton?.Dispose();
				_browseButtonTextView?.Dispose();
			}
			
			_shadow = null;
			_noThisDayIllustration = null;
			_dragAndDropTextView = null;
			_browseView = null;
			_browseButton = null;
			_browseButtonTextView = null;
			
			base.Dispose(disposing);
		}
		
		#endregion IDisposable Support

		#region Variables
		
		#region UI
		
		/// <summary>
		/// The illustration is static, so every instance shares one image.
		/// </summary>
		private static NSImage ThisDayEmptyIllustrationIcon = NSImage.ImageNamed("hanging-pics-small-illo");
		
		private NSShadow _shadow;
		private NSImageView _noThisDayIllustration;
		private NSTextField _dragAndDropTextView;
		private NSStackView _browseView;
		private DriveButton _browseButton;
		private NSTextField _browseButtonTextView;
		private CGSize _cardSize;		
		
		#endregion UI
		
		#region Reactive
		
		/// <summary>
		/// Holds the link from the browse button to the current command; Refresh replaces it.
		/// </summary>
		private IDisposable _browseForBackupScope;
		
		#endregion Reactive
		
		#endregion Variables
	}
}
