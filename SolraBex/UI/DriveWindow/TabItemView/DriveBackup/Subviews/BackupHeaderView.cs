/*
 * Header strip of the backup screen with two vertically centered buttons: an add button near the
 * leading edge and a pause/resume button just after it. Clicks are exposed as observables, while
 * the enabled state, visibility and title of the pause/resume button are set from outside. The
 * buttons are built in the constructor, so the click observables can be read as soon as the view
 * exists.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews
{
	public class BackupHeaderView : NSView
	{
		private DriveButton _addBackupButton;
		private DriveButton _pauseResumeButton;

		public BackupHeaderView()
		{
			TranslatesAutoresizingMaskIntoConstraints = false;
			Initialize();
		}

		/// <summary>
		/// Each read calls AsObservable on the button, so these properties can only be read between
		/// construction and Dispose, which sets the buttons to null.
		/// </summary>
		public IObservable<Unit> AddBackupButtonClicked => _addBackupButton.AsObservable();

		public IObservable<Unit> PauseResumeButtonClicked => _pauseResumeButton.AsObservable();

		private void Initialize()
		{
			this.SetBackgroundColor(UIExtensions.TabContentBackground);

			_addBackupButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_statuswindow_scheduletab_mainview_addschedulebuttontitle);
			_addBackupButton.VerticalPadding = 10;

			// Built as a primary button and then restyled white, so it looks different from the
			// add button.
			_pauseResumeButton = DriveButton.PrimaryButton(Strings.clouddrive_desktop_backupscreen_pauseallbackups);
			_pauseResumeButton.SetWhiteButtonStyle();
			_pauseResumeButton.VerticalPadding = 10;

			AddSubview(_addBackupButton);
			AddSubview(_pauseResumeButton);
			// The add button sits 15 points from the leading edge and the pause/resume button 5
			// points after its trailing edge; the only vertical rule is centering.
			AddConstraints(new[]{
				NSLayoutConstraint.Create(_addBackupButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
				NSLayoutConstraint.Create(_addBackupButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 15),
				NSLayoutConstraint.Create(_pauseResumeButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 0),
				NSLayoutConstraint.Create(_pauseResumeButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _addBackupButton, NSLayoutAttribute.Trailing, 1, 5),
			});
		}

		/// <summary>
		/// Disabling also swaps the hover cursor to the arrow, so a disabled button does not show
		/// the pointing hand.
		/// </summary>
		public void EnableButton(bool enabled)
		{
			_pauseResumeButton.Enabled = enabled;
			_pauseResumeButton.HoverCursor = enabled ? NSCursor.PointingHandCursor : NSCursor.ArrowCursor;
		}

		/// <summary>
		/// Shows or hides only the pause/resume button; the add button is not touched.
		/// </summary>
		public void ToggleButton(bool visible)
		{
			_pauseResumeButton.Hidden = !visible;

		}

		/// <summary>
		/// Null titles are rejected; the button keeps its previous text.
		/// </summary>
		public void UpdateButtonText(string text)
		{
			if(text == null)
				throw new ArgumentNullException(nameof(text), "[NullGuard] text is null.");

			_pauseResumeButton.Title = text;
		}

		#region IDisposable

		/// <summary>
		/// Disposes both buttons only on an explicit dispose, then clears them in every case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_addBackupButton?.Dispose();
				_pauseResumeButton?.Dispose();
			}

			_addBackupButton = null;
			_pauseResumeButton = null;
			base.Dispose(disposing);
		}

		#endregion IDisposable
	}
}
