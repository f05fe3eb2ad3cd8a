/*
 * Shows a backup item's status as a right-aligned vertical stack: a coloured primary line, plus a
 * smaller secondary line that is in the stack only while it has text. SetContext first copies the
 * view model's current values into the labels. It then calls WireEvents, which drops any earlier
 * subscriptions and subscribes to later changes, delivering them on the main-thread scheduler. The
 * owning row switches the primary line to bold through ToggleStatusFont. Dispose tears down the
 * subscriptions and both labels.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;
using NullGuard;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
	public class BackupItemStatusView : NSStackView
	{
		/// <summary>
		/// Primary status label and the stack's only permanent arranged view; it is created during
		/// construction and cleared by Dispose.
		/// </summary>
		[CanBeNull] private NSTextField _statusTextView;

		/// <summary>
		/// Secondary label, created up front but arranged in the stack only while there is sub
		/// text, so Views.Length tells whether it is shown.
		/// </summary>
		[CanBeNull] private NSTextField _statusSubTextView;

		/// <summary>
		/// Subscriptions for the view model currently shown; replaced on every SetContext so only
		/// one model drives the labels.
		/// </summary>
		[CanBeNull] private CompositeDisposable _scope;

		public BackupItemStatusView() => Initialize();

		private void Initialize()
		{
			TranslatesAutoresizingMaskIntoConstraints = false;
			Spacing = 1f;
			Orientation = NSUserInterfaceLayoutOrientation.Vertical;
			// Trailing alignment right-aligns the two labels when their widths differ.
			Alignment = NSLayoutAttribute.Trailing;
			Identifier = nameof(BackupItemStatusView);
			AddSubviews();
		}

		private void AddSubviews()
		{
			_statusTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = nameof(_statusTextView),
				BackgroundColor = NSColor.Clear,
				Bordered = false,
				Editable = false,
				Selectable = false,
				WantsLayer = true,
				Alignment = NSTextAlignment.Left,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TextColor = UIExtensions.PrimaryTextColor,
				Font = NSFont.SystemFontOfSize(11f)
			};
			// A compression resistance of 1 lets the label give up width to its neighbours and
			// truncate in the middle instead of widening the row.
			_statusTextView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

			_statusSubTextView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = nameof(_statusSubTextView),
				BackgroundColor = NSColor.Clear,
				Bordered = false,
				Editable = false,
				Selectable = false,
				WantsLayer = true,
				Alignment = NSTextAlignment.Left,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TextColor = UIExtensions.PrimaryTextColor,
				Font = NSFont.SystemFontOfSize(10f)
			};
			_statusSubTextView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

			// Only the primary label is arranged here; UpdateStatusSubText adds the secondary one
			// when text arrives.
			this.AddView(_statusTextView, NSStackViewGravity.Leading);
		}

		private void UpdateStatusText([CanBeNull] string text, BackupStatusAlertLevel backupStatusAlertLevel)
		{
			// The tooltip repeats the text so a middle-truncated status can still be read on
			// hover.
			_statusTextView.StringValue = text;
			_statusTextView.ToolTip = text;

			switch (backupStatusAlertLevel)
			{
				case BackupStatusAlertLevel.Info:
					_statusTextView.TextColor = UIExtensions.InfoStatusColor;
					break;
				case BackupStatusAlertLevel.Warning:
					_statusTextView.TextColor = UIExtensions.WarningStatusColor;
					break;
				case BackupStatusAlertLevel.Error:
					_statusTextView.TextColor = UIExtensions.ErrorStatusColor;
					break;
				case BackupStatusAlertLevel.Success:
					_statusTextView.TextColor = UIExtensions.SuccessStatusColor;
					break;
				// Any level not listed above, including unnamed enum values, falls back to the
				// normal colour.
				default:
					_statusTextView.TextColor = UIExtensions.NormalStatusColor;
					break;
			}
		}

		private void UpdateStatusSubText([CanBeNull] string text)
		{
			// Views.Length is 2 while the sub label is shown and 1 otherwise. For "" while shown,
			// the label is removed; for "x" while hidden, it is filled and added; for "x" while
			// shown, only the text changes; for "" while hidden, nothing happens.
			if (string.IsNullOrEmpty(text) && (Views.Length == 2))
			{
				this.RemoveView(_statusSubTextView);
			}
			else if (!string.IsNullOrEmpty(text) && (Views.Length == 1))
			{
				_statusSubTextView.StringValue = text;
				_statusSubTextView.ToolTip = text;
				this.AddView(_statusSubTextView, NSStackViewGravity.Trailing);
			}
			else if (!string.IsNullOrEmpty(text) && (Views.Length == 2))
			{
				_statusSubTextView.StringValue = text;
				_statusSubTextView.ToolTip = text;
			}
		}

		private void WireEvents([NotNull] BackupItemStatusViewModel backupItemStatusViewModel)
		{
			// Disposing first stops callbacks from a previously bound view model before the new
			// one is wired.
			_scope?.Dispose();
			_scope = null;
			_scope = new CompositeDisposable();
			// Both properties are reduced to Unit and merged so that a change to either one
			// re-renders the line with both current values, keeping the text and colour
			// consistent.
			backupItemStatusViewModel
			                          .ObservableForPropertyValue(x => x.StatusText)
			                          .ToUnit()
			                          .Merge(
			                                 backupItemStatusViewModel
			                                                          .ObservableForPropertyValue(x => x.StatusAlertLevel)
			                                                          .ToUnit())
			                          .ObserveOn(RxApp.MainThreadScheduler)
			                          .Subscribe(
			                                     _ => UpdateStatusText(
			                                                           backupItemStatusViewModel.StatusText,
			                                                           backupItemStatusViewModel.StatusAlertLevel))
			                          .WithScope(_scope);

			// The sub text is passed through as its value, so UpdateStatusSubText decides whether
			// to show, update or hide the label.
			backupItemStatusViewModel
			                          .ObservableForPropertyValue(x => x.StatusSubText)
			                          .ObserveOn(RxApp.MainThreadScheduler)
			                          .Subscribe(UpdateStatusSubText)
			                          .WithScope(_scope);
		}

		public void SetContext([NotNull] BackupItemStatusViewModel backupItemStatusViewModel)
		{
			if (backupItemStatusViewModel == null)
			{
				throw new ArgumentNullException(nameof(backupItemStatusViewModel), "[NullGuard] backupItemStatusViewModel is null.");
			}

			// Current values are applied synchronously, so the labels are correct before any
			// change notification arrives.
			UpdateStatusText(backupItemStatusViewModel.StatusText, backupItemStatusViewModel.StatusAlertLevel);
			UpdateStatusSubText(backupItemStatusViewModel.StatusSubText);
			WireEvents(backupItemStatusViewModel);
			// Requests a redraw after the label contents and stack membership have changed.
			NeedsDisplay = true;
		}

		public void ToggleStatusFont(bool bold)
		{
			// Only the weight changes; size 11 matches the font set in AddSubviews.
			_statusTextView.Font = bold ? NSFont.BoldSystemFontOfSize(11f) : NSFont.SystemFontOfSize(11f);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_scope?.Dispose();
				// Subviews are detached before the labels themselves are disposed.
				this.RemoveAllSubviews();
				_statusTextView?.Dispose();
				_statusSubTextView?.Dispose();
			}

			// Fields are cleared on both dispose paths, so a later call sees null rather than a
			// disposed label.
			_scope = null;
			_statusTextView = null;
			_statusSubTextView = null;
			base.Dispose(disposing);
		}
	}
}
