/*
 * Shows a fixed welcome page with a header band, an illustration, two message lines and a link
 * button, all built and laid out in the constructor. Building the page also records one
 * screen-view metric. Clicks on the link are exposed as an observable for a controller to act on,
 * and Dispose releases the message and illustration views.
 */
using System;
using System.Reactive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using AppKit;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
	public class WelcomePage : NSView
	{
		/// <summary>
		/// The NSImage for the welcome page illustration
		/// </summary>
		private static readonly NSImage WelcomePageImage = NSImage.ImageNamed("ftue-welcome-illo");

		/// <summary>
		/// The NSView containing the welcome view header
		/// </summary>
		private NSView _headerView;

		/// <summary>
		/// The NSTextField containing the welcome view header text
		/// </summary>
		private NSTextField _headerTextView;

		/// <summary>
		/// The NSImageView containing the welcome page illustration
		/// </summary>
		private NSImageView _welcomePageIconView;

		/// <summary>
		/// The NSTextField containing the primary welcome message
		/// </summary>
		private NSTextField _welcomePageMessageOneView;

		/// <summary>
		/// The NSTextField containing the secondary welcome message
		/// </summary>
		private NSTextField _welcomePageMessageTwoView;

		/// <summary>
		/// The button used to redirect users to the online help page
		/// </summary>
		private DriveButton _learnMoreLink;

		public WelcomePage()
		{
			TranslatesAutoresizingMaskIntoConstraints = false;
			// Because every control is created here, OnLearnMoreClicked has a button to read from
			// as soon as construction finishes.
			AddSubviews();

			// Track screen view metric for Welcome page
			App.AddBusinessMetric(BusinessMetrics.ScreenView, 1, "FTUE", "Welcome", null, LogEventLevel.Information);
		}

		private void AddSubviews()
		{
			_headerView = new NSView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_headerView",
			};
			_headerView.SetBackgroundColor(UIExtensions.WindowChromeDarkColor);

			_headerTextView = new NSTextField
			{
				Font = NSFont.SystemFontOfSize(30f),
				Editable = false,
				Bordered = false,
				Selectable = false,
				DrawsBackground = false,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_ftuewindow_welcomepage_header,
				Identifier = "_headerTextView",
				TextColor = UIExtensions.WhiteButtonColor,
			};

			_welcomePageIconView = new NSImageView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Image = WelcomePageImage,
				Identifier = "_welcomePageIconView",
			};

			// Both message lines are single lines at 24pt that truncate in the middle when too
			// wide; they are centered horizontally by constraints rather than by text alignment.
			_welcomePageMessageOneView = new NSTextField
			{
				Font = NSFont.SystemFontOfSize(24f),
				Editable = false,
				Bordered = false,
				Selectable = false,
				DrawsBackground = false,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_ftuewindow_welcomepage_message_one,
				Identifier = "_welcomePageMessageOneView",
				TextColor = UIExtensions.WhiteButtonColor,
			};

			_welcomePageMessageTwoView = new NSTextField
			{
				Font = NSFont.SystemFontOfSize(24f),
				Editable = false,
				Bordered = false,
				Selectable = false,
				DrawsBackground = false,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_ftuewindow_welcomepage_message_two,
				Identifier = "_welcomePageMessageTwoView",
				TextColor = UIExtensions.WhiteButtonColor,
			};

			// The link button's underline is turned off and its font is set to 16pt, so it reads
			// as plain link text.
			_learnMoreLink = DriveButton.HyperlinkButton(Strings.clouddrive_desktop_ftuewindow_welcomepage_learnmore);
			_learnMoreLink.TextUnderlineStyle = NSUnderlineStyle.None;
			_learnMoreLink.FontSize = 16;

			// The header text is placed inside the band before the band is added, so the centering
			// constraints below can refer to both views.
			_headerView.AddSubview(_headerTextView);
			AddSubview(_headerView);
			AddSubview(_welcomePageIconView);
			AddSubview(_welcomePageMessageOneView);
			AddSubview(_welcomePageMessageTwoView);
			AddSubview(_learnMoreLink);

			// A single column, all centered horizontally: header band 78pt, the 264×160
			// illustration 49pt below it, message one 30pt under the image, message two 2pt under
			// that, and the link 30pt further down. The top of message one sits 78 + 49 + 160 + 30
			// = 317pt from the top of the page.
			AddConstraints(new []
			{
				NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
				NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 78),

				NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterX, 1, 0),
				NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterY, 1, 0),

				NSLayoutConstraint.Create(_welcomePageIconView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1, 49),
				NSLayoutConstraint.Create(_welcomePageIconView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
				NSLayoutConstraint.Create(_welcomePageIconView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 160),
				NSLayoutConstraint.Create(_welcomePageIconView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 264),

				NSLayoutConstraint.Create(_welcomePageMessageOneView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _welcomePageIconView, NSLayoutAttribute.Bottom, 1, 30),
				NSLayoutConstraint.Create(_welcomePageMessageOneView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),

				NSLayoutConstraint.Create(_welcomePageMessageTwoView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _welcomePageMessageOneView, NSLayoutAttribute.Bottom, 1, 2),
				NSLayoutConstraint.Create(_welcomePageMessageTwoView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),

				NSLayoutConstraint.Create(_learnMoreLink, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _welcomePageMessageTwoView, NSLayoutAttribute.Bottom, 1, 30),
				NSLayoutConstraint.Create(_learnMoreLink, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
			});
		}

		/// <summary>
		/// Each read calls AsObservable on the link again; it returns null only if the link field
		/// is null.
		/// </summary>
		public IObservable<Unit> OnLearnMoreClicked => _learnMoreLink?.AsObservable();

		/// <summary>
		/// Releases the two message views and the illustration view and clears their fields. The
		/// shared static image is left untouched, since it belongs to the class rather than to this
		/// instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_welcomePageMessageOneView?.Dispose();
				_welcomePageMessageTwoView?.Dispose();
				_welcomePageIconView?.Dispose();
			}

			_welcomePageIconView = null;
			_welcomePageMessageOneView = null;
			_welcomePageMessageTwoView = null;

			base.Dispose(disposing);
		}
	}
}
