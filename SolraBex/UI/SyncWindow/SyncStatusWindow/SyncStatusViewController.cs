/*
 * Builds and drives a sync status panel: a header row with a status icon, a status label and a
 * filter popup, above a scrolling table of transfer items with a loading spinner centered over it.
 * The constructor creates the root view and then runs view creation, layout constraints and event
 * wiring, in that order. The wiring keeps the popup and the view model's selected filter in step
 * in both directions, hides the table while items load, and merges many view model and collection
 * changes into one refresh of the header icon and text. Every subscription is scoped to one
 * CompositeDisposable, which Dispose releases before the controls it updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.UI.DriveWindow.SyncTab;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView;
using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Sync;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.SyncWindow.SyncStatusWindow
{
    /// <summary>
    /// Sync tab normal view controller.
    /// </summary>
    public class SyncStatusViewController : NSViewController
    {
        /// <summary>
        /// Shared by all instances of the controller and loaded once per type; the header code
        /// compares against the syncing image by reference, so these exact instances must be the
        /// ones assigned.
        /// </summary>
        private static NSImage _syncingButtonImage = NSImage.ImageNamed("sync-icon-blue32");
        private static NSImage _syncCompleteButtonImage = NSImage.ImageNamed("complete-icon-green32");
        private static NSImage _pausedSyncButtonImage = NSImage.ImageNamed("pause-icon-gray32");
        private static NSImage _erroredButtonImage = NSImage.ImageNamed("error-icon32");

        /// <summary>
        /// Source of every value the header, popup and table show; set once in the constructor and
        /// never null afterwards.
        /// </summary>
        private SyncStatusTabViewModel _viewModel;
        private NSView _normalView;
        private NSScrollView _tableScrollView;
        private SyncTransferItemsTableView _syncTransferItemsTableView;
        private NSImageView _statusIcon;
        private NSTextField _statusDetailLabel;
        private NSTextField _filterLabel;
        private NSPopUpButton _filterSelection;
        private NSProgressIndicator _transferItemsLoadingIndicator;

        /// <summary>
        /// Collects the subscriptions made in WireEvents so they can all be released together in
        /// Dispose.
        /// </summary>
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Amazon.CloudDrive.UI.SyncWindow.SyncStatusWindow.SyncStatusViewController"/> class.
        /// </summary>
        /// <param name="viewModel">View model for the associated view.</param>
        public SyncStatusViewController(SyncStatusTabViewModel viewModel)
        {
            // Fails before any view is built, so a controller never exists with a null view model.
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");
            }

            _viewModel = viewModel;
            // Must exist before Initialize runs, because WireEvents scopes its subscriptions to
            // it.
            _subscriptions = new CompositeDisposable();
            // View is assigned before Initialize because CreateAndAddViews adds _normalView to it
            // and AddConstraints pins _normalView to it.
            View = new DriveTabItemView();
            Initialize();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Subscriptions are released first so that no queued callback can write to a control
            // after that control has been disposed.
            if (disposing)
            {
                _subscriptions?.Dispose();
                _syncTransferItemsTableView?.Dispose();
                _tableScrollView?.Dispose();
                _transferItemsLoadingIndicator?.Dispose();

                _statusIcon?.Dispose();
                _statusDetailLabel?.Dispose();
                _filterLabel?.Dispose();
                _filterSelection?.Dispose();

                _normalView?.Dispose();

                View?.Dispose();
            }

            // The fields are cleared whether or not disposing is true, so later access finds null
            // and not a released native object.
            _subscriptions = null;
            _syncTransferItemsTableView = null;
            _tableScrollView = null;
            _transferItemsLoadingIndicator = null;

            _statusIcon = null;
            _statusDetailLabel = null;
            _filterLabel = null;
            _filterSelection = null;

            _normalView = null;
            base.Dispose(disposing);
        }

        #region Private Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // The order matters: constraints need every view to be in the hierarchy, and
            // WireEvents immediately runs a header refresh that reads the icon and the label.
            CreateAndAddViews();
            AddConstraints();
            WireEvents();
        }

        /// <summary>
        /// Create views and add them to the parent.
        /// </summary>
        private void CreateAndAddViews()
        {
            // Create
            _normalView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_normalView"
            };
            // Gives the whole panel the shared tab content background, behind both the header and
            // the table.
            _normalView.SetBackgroundColor(UIExtensions.TabContentBackground);

            _tableScrollView = new NSScrollView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                HasHorizontalScroller = false,
                ScrollerStyle = NSScrollerStyle.Overlay,
                AutohidesScrollers = true,
                Identifier = "_tableScrollView"
            };
            // Clears any drag types registered on the scroll view so that it does not act as a
            // drop target.
            _tableScrollView.UnregisterDraggedTypes();

            // The table is bound to the view model's TransferItems collection, the same collection
            // whose changes later trigger header refreshes.
            _syncTransferItemsTableView = new SyncTransferItemsTableView(
                _viewModel.SyncItemsViewModel.TransferItems, _viewModel);
            // The table becomes the scrolled content, so the scroll view supplies its scrolling
            // and clipping.
            _tableScrollView.DocumentView = _syncTransferItemsTableView;
            _tableScrollView.HasVerticalScroller = true;
            _tableScrollView.HasHorizontalScroller = true;
            // Stops horizontal rubber-banding when the user scrolls sideways.
            _tableScrollView.HorizontalScrollElasticity = NSScrollElasticity.None;
            _tableScrollView.BorderType = NSBorderType.NoBorder;

            // Because IsDisplayedWhenStopped is false, the spinner is visible only while it
            // animates, which the loading subscription controls.
            _transferItemsLoadingIndicator = new NSProgressIndicator
            {
                Identifier = "_transferItemsLoadingIndicator",
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            _statusIcon = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                ImageScaling = NSImageScale.ProportionallyDown,
                Identifier = "_statusIcon"
            };

            // Status text is bold 14 pt and read-only; the header refresh rewrites its value.
            _statusDetailLabel = new NSTextField
            {
                Font = NSFont.BoldSystemFontOfSize(14),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_statusDetailLabel",
                TextColor = UIExtensions.PrimaryTextColor
            };
            // Keeps the status text on one line and truncates in the middle, so long text keeps
            // both its start and its end when the filter controls limit its width.
            _statusDetailLabel.Cell.Wraps = false;
            _statusDetailLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            _statusDetailLabel.Cell.UsesSingleLineMode = true;

            // Static caption that sits just left of the filter popup.
            _filterLabel = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(12),
                TextColor = UIExtensions.SecondaryTextColor,
                StringValue = Strings.clouddrive_desktop_statuswindow_showstatus,
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_filterLabel"
            };

            _filterSelection = new NSPopUpButton
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "_filterSelection"
            };
            // Popup titles are the localized names of the available filters, in their given order;
            // a selection is later turned back into a filter with LocalizedNameToEnum, so each
            // name must map back to its own filter.
            var items = new List<string>();
            foreach (var filter in _viewModel.SyncItemsViewModel.AvailableFilters)
            {
                items.Add(filter.EnumToLocalizedName(SyncItemsViewModel.ViewModelAssociatedWith));
            }
            _filterSelection.AddItems(items.ToArray());
            // Sets the popup to match the view model's current filter before any subscription
            // exists.
            _filterSelection.SelectItem(_viewModel.SyncItemsViewModel.SelectedFilter
                .EnumToLocalizedName(SyncItemsViewModel.ViewModelAssociatedWith));

            // Add subviews
            _normalView.AddSubview(_tableScrollView);
            // Added after the scroll view so the spinner draws on top of the table area.
            _normalView.AddSubview(_transferItemsLoadingIndicator);
            _normalView.AddSubview(_statusIcon);
            _normalView.AddSubview(_statusDetailLabel);
            _normalView.AddSubview(_filterLabel);
            _normalView.AddSubview(_filterSelection);

            // All content hangs off _normalView, which is the only child of the controller's root
            // view.
            View.AddSubview(_normalView);
        }

        /// <summary>
        /// Adds constraints to the view.
        /// </summary>
        private void AddConstraints()
        {
            // Despite its name this pins the leading edge; at priority 249 it sits just below the
            // default low priority of 250, so it yields when other constraints conflict with it.
            NSLayoutConstraint rightConstraint = NSLayoutConstraint.Create(_normalView,
                NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 0);
            rightConstraint.Priority = 249;

            // Header layout: icon 14 pt from the top and 18 pt from the leading edge at 32 x 32,
            // label 10 pt after the icon, popup 18 pt from the trailing edge with its caption 10
            // pt before it, and all three centered on the icon. The table starts 14 pt below the
            // icon, so its top is 14 + 32 + 14 = 60 pt below the top of _normalView, and it fills
            // the remaining width and height.
            View.AddConstraints(new[]
            {
                // normalView constraints
                NSLayoutConstraint.Create(_normalView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 0),

                rightConstraint,

                NSLayoutConstraint.Create(_normalView, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Width, 1, 0),

                NSLayoutConstraint.Create(_normalView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, View, NSLayoutAttribute.Height, 1, 0),

                // status icon constraints
                NSLayoutConstraint.Create(_statusIcon, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _normalView, NSLayoutAttribute.Top, 1.0f, 14.0f),

                NSLayoutConstraint.Create(_statusIcon, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, _normalView, NSLayoutAttribute.Leading, 1.0f, 18.0f),

                // 32 = width of this icon
                NSLayoutConstraint.Create(_statusIcon, NSLayoutAttribute.Width,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 32.0f),

                NSLayoutConstraint.Create(_statusIcon, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1.0f, 32.0f),

                // status detail constraints
                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, _statusIcon, NSLayoutAttribute.Trailing, 1.0f, 10.0f),

                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _statusIcon, NSLayoutAttribute.CenterY, 1.0f, 0.0f),

                NSLayoutConstraint.Create(_statusDetailLabel, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.LessThanOrEqual, _filterLabel, NSLayoutAttribute.Leading, 1.0f, -10f),

                // transfer selection
                NSLayoutConstraint.Create(_filterSelection, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _normalView, NSLayoutAttribute.Trailing, 1.0f, -18.0f),

                NSLayoutConstraint.Create(_filterSelection, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _statusIcon, NSLayoutAttribute.CenterY, 1.0f, 0.0f),

                NSLayoutConstraint.Create(_filterLabel, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _filterSelection, NSLayoutAttribute.Leading, 1.0f, -10.0f),

                NSLayoutConstraint.Create(_filterLabel, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _statusIcon, NSLayoutAttribute.CenterY, 1.0f, 0.0f),

                // table view constraints
                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, _normalView, NSLayoutAttribute.Leading, 1.0f, 0.0f),

                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _normalView, NSLayoutAttribute.Trailing, 1.0f, 0.0f),

                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, _statusIcon, NSLayoutAttribute.Bottom, 1.0f, 14.0f),

                NSLayoutConstraint.Create(_tableScrollView, NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal, _normalView, NSLayoutAttribute.Bottom, 1.0f, 0.0f),

                // transfer items loading indicator
                NSLayoutConstraint.Create(_transferItemsLoadingIndicator, NSLayoutAttribute.CenterX,
                    NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.CenterX, 1.0f, 0.0f),

                NSLayoutConstraint.Create(_transferItemsLoadingIndicator, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _tableScrollView, NSLayoutAttribute.CenterY, 1.0f, 0.0f)
            });
        }

        /// <summary>
        /// Wires up methods from events that need it.
        /// Subscribes to events I care about.
        /// </summary>
        private void WireEvents()
        {
            // selection changed
            _filterSelection.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // Maps the chosen popup title back to a filter; setting it raises the
                    // SelectedFilter subscription below, which reselects the same item and
                    // refreshes the header.
                    _viewModel.SyncItemsViewModel.SelectedFilter =
                        TransferItemFilterExtensions.LocalizedNameToEnum(_filterSelection.TitleOfSelectedItem);
                })
                .WithScope(_subscriptions);

            // selected filter changed
            _viewModel.ObservableForProperty(v => v.SyncItemsViewModel.SelectedFilter)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(s =>
                {
                    // Keeps the popup in step when the filter is changed from elsewhere, then
                    // refreshes the header, because its content depends on the filter.
                    _filterSelection.SelectItem(
                        s.Value.EnumToLocalizedName(SyncItemsViewModel.ViewModelAssociatedWith));
                    UpdateSyncStatusButtonAndLabel();
                })
                .WithScope(_subscriptions);

            // loading updated
            _viewModel.ObservableForPropertyValue(p => p.SyncItemsViewModel.TransferItemsLoading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(loading =>
                {
                    // While items load, the table is hidden and the spinner turns; when loading
                    // ends, stopping the spinner also hides it.
                    if (loading)
                    {
                        _syncTransferItemsTableView.Hidden = true;
                        _transferItemsLoadingIndicator.StartAnimation(this);
                    }
                    else
                    {
                        _syncTransferItemsTableView.Hidden = false;
                        _transferItemsLoadingIndicator.StopAnimation(this);
                    }
                })
                .WithScope(_subscriptions);

            // Update status label
            var collectionChanges = Observable.FromEventPattern<
                    NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                        arg => _viewModel.SyncItemsViewModel.TransferItems.CollectionChanged += arg,
                        arg => _viewModel.SyncItemsViewModel.TransferItems.CollectionChanged -= arg);

            // All nine sources are reduced to Unit, so a change in any one of them triggers the
            // same refresh. The collection event handler is attached only while the subscription
            // lives. Updates are moved to the main thread because they touch AppKit controls, and
            // StartWith emits once at subscription, which fills the header before any change
            // arrives.
            Observable.Merge(
                    _viewModel.ObservableForProperty(v => v.RemainingItems).ToUnit(),
                    _viewModel.ObservableForProperty(v => v.ErroredCount).ToUnit(),
                    _viewModel.ObservableForProperty(v => v.ShouldShowConfiguring).ToUnit(),
                    _viewModel.ObservableForProperty(v => v.ShouldShowPaused).ToUnit(),
                    _viewModel.ObservableForProperty(v => v.ShouldShowPausing).ToUnit(),
                    _viewModel.ObservableForProperty(v => v.ShouldShowResuming).ToUnit(),
                    _viewModel.ObservableForProperty(v => v.ShouldShowSyncing).ToUnit(),
                    _viewModel.ObservableForProperty(v => v.ShouldShowSynced).ToUnit(),
                    collectionChanges.ToUnit())
                .ObserveOn(RxApp.MainThreadScheduler)
                .StartWith(Unit.Default)
                .Subscribe(_ => { UpdateSyncStatusButtonAndLabel(); })
                .WithScope(_subscriptions);
        }

        /// <summary>
        /// Updates the label and image on the button
        /// </summary>
        private void UpdateSyncStatusButtonAndLabel()
        {
            // Only the Syncing and Failed filters change the header; under any other filter the
            // icon and label keep their last values.
            if (_viewModel.SyncItemsViewModel.SelectedFilter == TransferItemFilter.Syncing)
            {
                // States are checked in a fixed order: syncing, configuring, paused, synced,
                // pausing. The first true flag wins. If none is true, the icon and label keep
                // their previous values.
                if (_viewModel.ShouldShowSyncing)
                {
                    // Assigns the image only when a different instance is shown, so repeated
                    // refreshes while syncing do not reset it.
                    if (!ReferenceEquals(_statusIcon.Image, _syncingButtonImage))
                    {
                        _statusIcon.Image = _syncingButtonImage;
                    }

                    // This text is used when RemainingItems is zero or below. A count of 1 uses
                    // the singular format, and a count of 1234 uses the plural format with "N0"
                    // grouping, which gives "1,234" in an English culture.
                    string syncButtonString = Strings.clouddrive_desktop_statuswindow_statusprocessing;
                    if (_viewModel.RemainingItems > 1)
                    {
                        syncButtonString = string.Format(
                            Strings.clouddrive_desktop_syncwindow_syncingitems_plural,
                            _viewModel.RemainingItems.ToString("N0"));
                    }
                    else if (_viewModel.RemainingItems == 1)
                    {
                        syncButtonString = string.Format(
                            Strings.clouddrive_desktop_syncwindow_syncingitems,
                            _viewModel.RemainingItems.ToString("N0"));
                    }

                    // The label is always written in this branch, even when the icon was already
                    // the syncing image.
                    _statusDetailLabel.StringValue = syncButtonString;
                }
                else if (_viewModel.ShouldShowConfiguring)
                {
                    // Configuring shows the syncing icon with the text for fetching changes.
                    _statusIcon.Image = _syncingButtonImage;
                    _statusDetailLabel.StringValue = Strings.clouddrive_desktop_contextmenu_message_getchanges;
                }
                else if (_viewModel.ShouldShowPaused)
                {
                    // Both paused and pausing show the gray pause icon and differ only in their
                    // text.
                    _statusIcon.Image = _pausedSyncButtonImage;
                    _statusDetailLabel.StringValue = Strings.clouddrive_desktop_syncwindow_syncpaused;
                }
                else if (_viewModel.ShouldShowSynced)
                {
                    // The green complete icon appears only when none of the syncing, configuring
                    // or paused flags are set.
                    _statusIcon.Image = _syncCompleteButtonImage;
                    _statusDetailLabel.StringValue = Strings.clouddrive_desktop_contextmenu_message_transfercomplete;
                }
                else if (_viewModel.ShouldShowPausing)
                {
                    _statusIcon.Image = _pausedSyncButtonImage;
                    _statusDetailLabel.StringValue = Strings.clouddrive_desktop_syncwindow_pausesync;
                }

                // The label's text length may have changed, so its intrinsic width is recomputed
                // and layout is redone, letting the trailing limit against the filter caption
                // apply again.
                _statusDetailLabel.InvalidateIntrinsicContentSize();
                View.LayoutSubtreeIfNeeded();
            }
            else if (_viewModel.SyncItemsViewModel.SelectedFilter == TransferItemFilter.Failed)
            {
                // For example, an ErroredCount of 3 shows the error icon and the failure text
                // formatted with "3". A count of zero clears both the icon and the label.
                if (_viewModel.ErroredCount > 0)
                {
                    _statusIcon.Image = _erroredButtonImage;
                    _statusDetailLabel.StringValue = string.Format(
                        Strings.clouddrive_desktop_syncwindow_failedtosync, _viewModel.ErroredCount.ToString("N0"));
                }
                else
                {
                    _statusIcon.Image = null;
                    _statusDetailLabel.StringValue = string.Empty;
                }
            }
        }

        #endregion
    }
}
