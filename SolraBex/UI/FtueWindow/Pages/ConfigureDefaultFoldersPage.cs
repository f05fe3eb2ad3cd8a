/*
 * Builds a first-run page that starts with a centered spinner and later swaps it for the full
 * layout: a dark header band, a wrapping subheader, two folder tiles side by side, and an info
 * line at the bottom. Callers use AddLoadingView first, then AddMainView, which removes the
 * spinner and creates every control, then ConfigureView to fill in texts and icons. After that,
 * the selection setters and UpdateExtraInfo push later state into the page. The two selection
 * observables report tile clicks back out, and they are null until AddMainView has created the
 * tiles.
 */
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.Resources;
using System;
using System.Reactive;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.FtueWindow.Pages
{
	public class ConfigureDefaultFoldersPage : NSView
	{
		/// <summary>
		/// Set only between AddLoadingView and AddMainView; AddMainView and Dispose both clear it
		/// again.
		/// </summary>
		private ColoredProgressIndicator _loadingViewIndicator;

		/// <summary>
		/// Kept so AddMainView can remove exactly the spinner's constraints, leaving any others on
		/// the page in place.
		/// </summary>
		private NSLayoutConstraint[] _loadingViewConstraints;

		private NSView _headerView;

		private NSTextField _headerTextView;

		private NSTextField _subheaderTextView;

		private NSTextField _extraInfoTextView;

		private NSStackView _foldersContainer;

		/// <summary>
		/// Both tiles are created in AddMainView, so ConfigureView, the selection setters and the
		/// selection observables all depend on AddMainView having run first.
		/// </summary>
		private DefaultFolderView _picturesFolderView;

		private DefaultFolderView _moviesFolderView;

		public ConfigureDefaultFoldersPage()
		{
			// The page is sized and placed by constraints from its container rather than by frame
			// autoresizing.
			TranslatesAutoresizingMaskIntoConstraints = false;
		}

		public void AddMainView()
		{

			// Skipped when AddMainView runs without a prior AddLoadingView, since there is nothing
			// to remove then.
			if (_loadingViewConstraints != null)
			{
				RemoveConstraints(_loadingViewConstraints);
			}
			_loadingViewConstraints = null;
			// The spinner is detached from the page before it is disposed; clearing the field
			// afterwards keeps Dispose from disposing it a second time.
			_loadingViewIndicator?.RemoveFromSuperview();
			_loadingViewIndicator?.Dispose();
			_loadingViewIndicator = null;

			_headerView = new NSView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "_headerView",
			};
			_headerView.SetBackgroundColor(UIExtensions.WindowChromeDarkColor);

			// The header is a single line, so a header too wide for the window loses characters in
			// the middle instead of wrapping.
			_headerTextView = new NSTextField
			{
				Font = NSFont.SystemFontOfSize(30f),
				Editable = false,
				Bordered = false,
				Selectable = false,
				DrawsBackground = false,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_header,
				Identifier = "_headerTextView",
				TextColor = UIExtensions.WhiteButtonColor,
			};

			_subheaderTextView = new NSTextField
			{
				Font = NSFont.SystemFontOfSize(14f),
				Editable = false,
				Bordered = false,
				Selectable = false,
				DrawsBackground = false,
				LineBreakMode = NSLineBreakMode.ByWordWrapping,
				Alignment = NSTextAlignment.Center,
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_subheader,
				Identifier = "_subheaderTextView",
				TextColor = UIExtensions.WhiteButtonColor,
			};

			// Starts with the text for isPrime false; UpdateExtraInfo replaces it once the real
			// value is known.
			_extraInfoTextView = new NSTextField
			{
				Font = NSFont.SystemFontOfSize(14f),
				Editable = false,
				Bordered = false,
				Selectable = false,
				DrawsBackground = false,
				LineBreakMode = NSLineBreakMode.ByWordWrapping,
				Alignment = NSTextAlignment.Center,
				TranslatesAutoresizingMaskIntoConstraints = false,
				StringValue = Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_nonprime_info,
				Identifier = "_extraInfoTextView",
				TextColor = UIExtensions.WhiteButtonColor,
			};

			// The header text sits inside the band so the centering constraints below can center
			// it within the 78pt band.
			_headerView.AddSubview(_headerTextView);

			_foldersContainer = new NSStackView
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
				Spacing = 46,
			};
			_picturesFolderView = new DefaultFolderView();
			_moviesFolderView = new DefaultFolderView();
			// Center gravity keeps the two tiles grouped in the middle of the full-width stack,
			// 46pt apart.
			_foldersContainer.SetViews(new [] { _picturesFolderView, _moviesFolderView }, NSStackViewGravity.Center);

			AddSubview(_headerView);
			AddSubview(_subheaderTextView);
			AddSubview(_extraInfoTextView);
			AddSubview(_foldersContainer);

			// A low compression resistance (250) lets the subheader narrow to fit its 100pt side
			// margins and wrap, rather than forcing the page wider; in a 700pt-wide page the text
			// is capped at 500pt.
			_subheaderTextView.SetContentCompressionResistancePriority(250, NSLayoutConstraintOrientation.Horizontal);

			// From the top down: header band 78pt high, subheader 30pt below it, tile row 40pt
			// below the subheader, and the info line pinned 30pt above the bottom at a fixed width
			// of 550pt. Two 217×189 tiles with 46pt spacing make a row 480pt wide.
			AddConstraints(new[]
			{
				NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
				NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
				NSLayoutConstraint.Create(_headerView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 78),

				NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterX, 1, 0),
				NSLayoutConstraint.Create(_headerTextView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.CenterY, 1, 0),

				NSLayoutConstraint.Create(_subheaderTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _headerView, NSLayoutAttribute.Bottom, 1, 30),
				NSLayoutConstraint.Create(_subheaderTextView, NSLayoutAttribute.Left, NSLayoutRelation.GreaterThanOrEqual, this, NSLayoutAttribute.Left, 1, 100),
				NSLayoutConstraint.Create(_subheaderTextView, NSLayoutAttribute.Right, NSLayoutRelation.LessThanOrEqual, this, NSLayoutAttribute.Right, 1, -100),

				NSLayoutConstraint.Create(_extraInfoTextView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, -30),
				NSLayoutConstraint.Create(_extraInfoTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
				NSLayoutConstraint.Create(_extraInfoTextView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 550),

				NSLayoutConstraint.Create(_foldersContainer, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _subheaderTextView, NSLayoutAttribute.Bottom, 1, 40),
				NSLayoutConstraint.Create(_foldersContainer, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
				NSLayoutConstraint.Create(_foldersContainer, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
				NSLayoutConstraint.Create(_foldersContainer, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),

				NSLayoutConstraint.Create(_picturesFolderView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 217),
				NSLayoutConstraint.Create(_picturesFolderView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 189),

				NSLayoutConstraint.Create(_moviesFolderView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 217),
				NSLayoutConstraint.Create(_moviesFolderView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 189),
			});
		}

		public void AddLoadingView()
		{
			// A 24×24 spinner in the header's dark color, centered on the page. Its constraints
			// are stored for later removal by AddMainView.
			_loadingViewIndicator = new ColoredProgressIndicator();
			_loadingViewIndicator.SetColor(UIExtensions.WindowChromeDarkColor);

			AddSubview(_loadingViewIndicator);

			// Center the progress indicator within the main window
			_loadingViewConstraints = new[]
			{
				NSLayoutConstraint.Create(_loadingViewIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
				NSLayoutConstraint.Create(_loadingViewIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
				NSLayoutConstraint.Create(_loadingViewIndicator, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 24),
				NSLayoutConstraint.Create(_loadingViewIndicator, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 24)
			};

			AddConstraints(_loadingViewConstraints);

			// Spin that baby!
			_loadingViewIndicator.StartAnimation(this);
		}

		/// <summary>
		/// Chooses one of two resource strings for the bottom line; this needs AddMainView to have
		/// created the text field.
		/// </summary>
		public void UpdateExtraInfo(bool isPrime)
		{
			_extraInfoTextView.StringValue =
				isPrime
					? Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_prime_info
					: Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_nonprime_info;
		}
		/// <summary>
		/// Overwrites the resource header texts set in AddMainView with the view model's strings.
		/// Throws on a null view model, and a null Pictures or Movies entry makes the setters throw
		/// a NullReferenceException.
		/// </summary>
		public void ConfigureView(FtueWindowViewModel viewModel)
		{
			if (viewModel == null)
				throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");

			SetPicturesFolder(viewModel.Pictures);
			SetMoviesFolder(viewModel.Movies);
			SetHeaderText(viewModel.DefaultFoldersHeader);
			SetSubHeaderText(viewModel.DefaultFoldersSubHeader);
		}

		private void SetPicturesFolder(DefaultFolderViewModel pictures)
		{
			_picturesFolderView.Title = pictures.Name;
			_picturesFolderView.Icon = pictures.FolderIcon;
		}

		private void SetMoviesFolder(DefaultFolderViewModel movies)
		{
			_moviesFolderView.Title = movies.Name;
			_moviesFolderView.Icon = movies.FolderIcon;
		}

		/// <summary>
		/// Only changes the tile's look; it does not raise anything back to the view model.
		/// </summary>
		public void SetPicturesSelection(bool selected)
		{
			_picturesFolderView.Selected = selected;
		}

		public void SetMoviesSelection(bool selected)
		{
			_moviesFolderView.Selected = selected;
		}

		private void SetHeaderText(string header)
		{
			_headerTextView.StringValue = header;
		}

		private void SetSubHeaderText(string header)
		{
			_subheaderTextView.StringValue = header;
		}

		/// <summary>
		/// Null before AddMainView; the controller uses null-conditional calls, so no subscription
		/// is made then.
		/// </summary>
		[CanBeNull]
		public IObservable<Unit> PicturesSelectionChanged => _picturesFolderView?.OnSelectionChanged;

		[CanBeNull]
		public IObservable<Unit> MoviesSelectionChanged => _moviesFolderView?.OnSelectionChanged;

		/// <summary>
		/// The header's subviews are removed before the header text and band are disposed. The
		/// fields are cleared whether or not disposing is true, so later null-conditional calls on
		/// them do nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_headerView?.RemoveAllSubviews();
				_headerTextView?.Dispose();
				_headerView?.Dispose();
				_subheaderTextView?.Dispose();
				_extraInfoTextView?.Dispose();
				_loadingViewIndicator?.Dispose();
			}

			_loadingViewIndicator = null;
			_headerView = null;
			_headerTextView = null;
			_subheaderTextView = null;
			_extraInfoTextView = null;

			base.Dispose(disposing);
		}
	}
}
