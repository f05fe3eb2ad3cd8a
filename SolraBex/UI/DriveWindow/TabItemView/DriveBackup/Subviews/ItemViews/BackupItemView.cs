/*
 * Abstract base for one backup row: a name stack on the left, a status stack, and an overflow menu
 * button pinned to the right. The constructor builds the subviews and constraints. SetContext
 * binds the row to an item by storing the background and click action, building the menu through
 * the subclass, and handing the status view model to BackupItemStatusView. It then rebuilds Scope
 * and runs InternalWireEvents. Those subscriptions update the name, the selection highlight and
 * the summary tooltip. Once the global transfer state has a worker state, they forward its State
 * changes to the subclass's OnWorkerStateChanged.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using NullGuard;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
	public abstract class BackupItemView : NSView
	{
		/// <summary>
		/// Mouse enter/exit tracking area matching the current bounds; replaced on every
		/// UpdateTrackingAreas.
		/// </summary>
		[NotNull] private NSTrackingArea _trackingArea;

		/// <summary>
		/// Background restored when the row is deselected; set by SetContext.
		/// </summary>
		[NotNull] private NSColor _originalBackgroundColor;

		protected BackupItemView() => Initialize();

		protected NSTextField NameView { get; private set; }

		[UsedImplicitly]
		protected BackupItemStatusView BackupItemStatusView { get; private set; }

		[UsedImplicitly]
		protected DriveButton OverflowMenuButton { get; private set; }

		protected NSStackView BackupItemInfoView { get; private set; }

		[UsedImplicitly]
		protected Action ClickAction { get; private set; }

		/// <summary>
		/// Holds every subscription for the currently bound item; disposed and recreated on each
		/// SetContext, so subclasses that add to it in InternalWireEvents have theirs dropped when
		/// the row is rebound.
		/// </summary>
		protected CompositeDisposable Scope { get; private set; }

		/// <summary>
		/// The layout chains right to left: the button sits 15 pt from the trailing edge, the
		/// status view ends 40 pt before the button, and the info stack runs from 15 pt inside the
		/// leading edge to 5 pt before the status view. All three views are vertically centred; an
		/// override that skips the base call loses these constraints.
		/// </summary>
		protected virtual void InternalAddConstraints()
		{
			AddConstraints(
			               NSLayoutConstraint.Create(
			                                         OverflowMenuButton,
			                                         NSLayoutAttribute.CenterY,
			                                         NSLayoutRelation.Equal,
			                                         this,
			                                         NSLayoutAttribute.CenterY,
			                                         1,
			                                         0),
			               NSLayoutConstraint.Create(
			                                         OverflowMenuButton,
			                                         NSLayoutAttribute.Trailing,
			                                         NSLayoutRelation.Equal,
			                                         this,
			                                         NSLayoutAttribute.Trailing,
			                                         1,
			                                         -15),
			               NSLayoutConstraint.Create(
			                                         BackupItemStatusView,
			                                         NSLayoutAttribute.CenterY,
			                                         NSLayoutRelation.Equal,
			                                         this,
			                                         NSLayoutAttribute.CenterY,
			                                         1,
			                                         0),
			               NSLayoutConstraint.Create(
			                                         BackupItemStatusView,
			                                         NSLayoutAttribute.Trailing,
			                                         NSLayoutRelation.Equal,
			                                         OverflowMenuButton,
			                                         NSLayoutAttribute.Leading,
			                                         1,
			                                         -40),
			               NSLayoutConstraint.Create(
			                                         BackupItemInfoView,
			                                         NSLayoutAttribute.CenterY,
			                                         NSLayoutRelation.Equal,
			                                         this,
			                                         NSLayoutAttribute.CenterY,
			                                         1,
			                                         0),
			               NSLayoutConstraint.Create(
			                                         BackupItemInfoView,
			                                         NSLayoutAttribute.Leading,
			                                         NSLayoutRelation.Equal,
			                                         this,
			                                         NSLayoutAttribute.Leading,
			                                         1,
			                                         15),
			               NSLayoutConstraint.Create(
			                                         BackupItemInfoView,
			                                         NSLayoutAttribute.Trailing,
			                                         NSLayoutRelation.Equal,
			                                         BackupItemStatusView,
			                                         NSLayoutAttribute.Leading,
			                                         1,
			                                         -5));
		}

		/// <summary>
		/// Runs inside WireEvents after Scope has been recreated, so every subscription here is
		/// tied to the current item.
		/// </summary>
		protected virtual void InternalWireEvents([NotNull] IBackupItem backupItem,
		                                          [NotNull] IGlobalBackupTransferState globalBackupTransferState)
		{
			// WorkerState may be null until a worker exists, so nulls are skipped. Each non-null
			// value subscribes to that worker's State, paired with this item's transfer state.
			globalBackupTransferState
				.ObservableForPropertyValue(x => x.WorkerState)
				.Where(x => x != null)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(
				           workerState => OnWorkerStateAvailable(
				                                                 workerState,
				                                                 backupItem.State))
				.WithScope(Scope);

			// Clicking the overflow button pops up the menu built by CreateMenu, with its first
			// item positioned at the button's origin. If no menu is set, the click does nothing.
			OverflowMenuButton
				.AsObservable()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(_ => Menu?.PopUpMenu(Menu.ItemAt(0), CGPoint.Empty, OverflowMenuButton))
				.WithScope(Scope);

			backupItem
				.ObservableForPropertyValue(x => x.Name)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(name => NameView.StringValue = name)
				.WithScope(Scope);

			backupItem
				.ObservableForPropertyValue(x => x.Selected)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(OnSelectionChanged)
				.WithScope(Scope);

			// The item's statistics summary goes to the subclass, which decides how it appears as
			// a tooltip.
			backupItem
				.State.ObservableForPropertyValue(x => x.StatsSummary)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(RefreshSummaryToolTip)
				.WithScope(Scope);
		}

		protected virtual void InternalAddSubviews()
		{
			NameView = new NSTextField
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				Identifier = "NameView",
				BackgroundColor = NSColor.Clear,
				Bordered = false,
				Editable = false,
				Selectable = false,
				WantsLayer = true,
				Alignment = NSTextAlignment.Left,
				LineBreakMode = NSLineBreakMode.TruncatingMiddle,
				TextColor = UIExtensions.PrimaryTextColor,
				Font = NSFont.SystemFontOfSize(13)
			};
			// Minimal compression resistance lets long names truncate in the middle instead of
			// pushing the status view aside.
			NameView.SetContentCompressionResistancePriority(1, NSLayoutConstraintOrientation.Horizontal);

			BackupItemInfoView = new NSStackView
			{
				Identifier = "BackupItemInfoView",
				TranslatesAutoresizingMaskIntoConstraints = false,
				Spacing = 1f,
				Orientation = NSUserInterfaceLayoutOrientation.Vertical,
				Alignment = NSLayoutAttribute.Leading
			};
			BackupItemInfoView.AddView(
			                           NameView,
			                           NSStackViewGravity.Center);

			BackupItemStatusView = new BackupItemStatusView();

			OverflowMenuButton = DriveButton.ImageButton(
			                                             Images.Assets[ImageType.OverflowGray18],
			                                             new CGSize(16f, 16f));

			AddSubview(BackupItemInfoView);
			AddSubview(BackupItemStatusView);
			AddSubview(OverflowMenuButton);
			// Constraints are added only after all three views are subviews, because the
			// constraints relate them to this view and to each other.
			InternalAddConstraints();
		}

		public void SetContext([NotNull] IBackupItem backupItem,
		                       [NotNull] Action clickAction,
		                       [NotNull] IGlobalBackupTransferState globalBackupTransferState,
		                       [NotNull] NSColor originalBackgroundColor)
		{
			if (backupItem == null)
			{
				throw new ArgumentNullException(nameof(backupItem), "[NullGuard] backupItem is null.");
			}

			if (clickAction == null)
			{
				throw new ArgumentNullException(nameof(clickAction), "[NullGuard] clickAction is null.");
			}

			if (globalBackupTransferState == null)
			{
				throw new ArgumentNullException(nameof(globalBackupTransferState), "[NullGuard] globalBackupTransferState is null.");
			}

			if (originalBackgroundColor == null)
			{
				throw new ArgumentNullException(nameof(originalBackgroundColor), "[NullGuard] originalBackgroundColor is null.");
			}

			// Stored before wiring so OnSelectionChanged can restore this colour on deselection.
			_originalBackgroundColor = originalBackgroundColor;
			this.SetBackgroundColor(originalBackgroundColor);
			ClickAction = clickAction;
			CreateMenu(backupItem);
			// The status stack binds to its own view model independently of this row's Scope.
			BackupItemStatusView.SetContext(backupItem.StatusViewModel);
			WireEvents(backupItem, globalBackupTransferState);
			NeedsDisplay = true;
		}

		public override void MouseUp([NotNull] NSEvent theEvent)
		{
			if (theEvent == null)
			{
				throw new ArgumentNullException(nameof(theEvent), "[NullGuard] theEvent is null.");
			}

			// A mouse-up anywhere on the row that reaches this method runs the click action set by
			// SetContext; before SetContext it does nothing.
			ClickAction?.Invoke();
		}

		/// <summary>
		/// AppKit calls this when the view's geometry changes. The old area is removed first so
		/// that exactly one area, sized to the current bounds, stays registered. ActiveAlways
		/// delivers enter/exit events even when the window is not key.
		/// </summary>
		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();

			if (_trackingArea != null)
			{
				RemoveTrackingArea(_trackingArea);
			}

			_trackingArea = new NSTrackingArea(
			                                   Bounds,
			                                   NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
			                                   this,
			                                   null);

			AddTrackingArea(_trackingArea);
		}

		protected abstract void RefreshSummaryToolTip([AllowNull] string toolTip);

		protected abstract void CreateMenu([NotNull] IBackupItem backupItem);

		protected abstract void OnWorkerStateChanged([NotNull] AggregatedWorkerState workerState,
		                                             [NotNull] IBackupTransferState backupTransferState);

		private void Initialize()
		{
			TranslatesAutoresizingMaskIntoConstraints = false;
			WantsLayer = true;
			// The layer border uses the tab background colour, giving each row a 1 pt outline.
			Layer.BorderWidth = 1f;
			Layer.BorderColor = UIExtensions.TabContentBackground.CGColor;
			InternalAddSubviews();
		}

		private void OnSelectionChanged(bool selected)
		{
			// Selection highlights the row and bolds the name; the status line follows through
			// ToggleStatusFont, and deselection restores the stored background and regular weight.
			if (selected)
			{
				this.SetBackgroundColor(UIExtensions.TabButtonSelectionColor);
				NameView.Font = NSFont.BoldSystemFontOfSize(13);
			}
			else
			{
				this.SetBackgroundColor(_originalBackgroundColor);
				NameView.Font = NSFont.SystemFontOfSize(13);
			}

			BackupItemStatusView.ToggleStatusFont(selected);
		}

		private void WireEvents([NotNull] IBackupItem backupItem,
		                        [NotNull] IGlobalBackupTransferState globalBackupTransferState)
		{
			// Disposing the old scope first stops callbacks from a previously bound item before
			// the new item's subscriptions start.
			Scope?.Dispose();
			Scope = null;
			Scope = new CompositeDisposable();
			InternalWireEvents(backupItem, globalBackupTransferState);
		}

		private void OnWorkerStateAvailable([NotNull] IWorkerState workerState, [NotNull] IBackupTransferState backupTransferState)
		{
			// Scope is null only before the first SetContext or after Dispose, so a late
			// worker-state value does nothing in those cases.
			if (Scope == null)
			{
				return;
			}

			// The new State subscription goes into Scope, so it ends with the other subscriptions
			// on the next SetContext or on Dispose.
			Scope.Add(
			          workerState
			          .ObservableForPropertyValue(x => x.State)
			          .ObserveOn(RxApp.MainThreadScheduler)
			          .Subscribe(
			                     currentWorkerState => OnWorkerStateChanged(currentWorkerState, backupTransferState)));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Tracking area and subscriptions go first, so no mouse or state callbacks reach
				// subviews that are about to be disposed.
				_trackingArea?.Dispose();
				Scope?.Dispose();
				NameView?.Dispose();
				BackupItemStatusView?.Dispose();
				OverflowMenuButton?.Dispose();
			}

			// References are cleared on both dispose paths, leaving null rather than disposed
			// objects behind.
			NameView = null;
			BackupItemStatusView = null;
			OverflowMenuButton = null;
			_trackingArea = null;
			Scope = null;
			base.Dispose(disposing);
		}
	}
}
