/*
 * Builds the activity panel as a vertical stack of a processing header, its items table, a waiting
 * header and its items table. Each table comes from an ActivityItemsTableViewController over the
 * matching view-model collection. The view model's ActivityDisplayMode decides which header is
 * active and which table is shown. Header clicks send the chosen mode back through
 * ChangeActivityDisplayModeCommand, and the resulting mode change updates the views. Remaining
 * counts from the view model become the headers' info text. Views must exist before WireEvents
 * subscribes, and every subscription lives in _scope until Dispose.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AppKit;
using System.Reactive.Disposables;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityViewController : NSViewController
    {
        /// <summary>
        /// Source of both item collections, the display mode, the remaining counts and sizes, and
        /// the command that changes mode.
        /// </summary>
        readonly ActivityViewModel _activityViewModel;
        /// <summary>
        /// Holds every subscription made in WireEvents and is disposed first in Dispose.
        /// </summary>
        CompositeDisposable _scope;

        NSStackView _activityStackView;
        ActivityToggleButtonView _processingItemsToggleButtonView;
        NSView _processingItemsTableView;
        ActivityItemsTableViewController _processingItemsTableViewController;
        ActivityToggleButtonView _waitingItemsToggleButtonView;
        NSView _waitingItemsTableView;
        ActivityItemsTableViewController _waitingItemsTableViewController;

        public ActivityViewController(ActivityViewModel activityViewModel)
        {
            Guard.RequireArgumentNotNull(nameof(activityViewModel), activityViewModel);

            _activityViewModel = activityViewModel;

            Initialize();
        }

        void Initialize()
        {
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ActivityViewController),
            };

            // The order matters: WireEvents subscribes to the toggle views' Clicked streams and
            // UpdateView reads the table views, so both must already exist.
            CreateAndAddViews();
            WireEvents();
        }

        void CreateAndAddViews()
        {
            // Zero spacing places each header directly against the table below it.
            _activityStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 0,
                Identifier = nameof(_activityStackView)
            };
            _processingItemsToggleButtonView = new ActivityToggleButtonView
            {
                HeaderText = Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_activitywindow_processingitems_title,
                Identifier = nameof(_processingItemsToggleButtonView)
            };
            // Each controller is stored alongside its View so that it stays alive as long as
            // this class.
            _processingItemsTableViewController = new ActivityItemsTableViewController(_activityViewModel.ProcessingItems);
            _processingItemsTableView = _processingItemsTableViewController.View;
            _waitingItemsToggleButtonView = new ActivityToggleButtonView
            {
                HeaderText = Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_activitywindow_waitingitems_title,
                Identifier = nameof(_waitingItemsToggleButtonView)
            };
            _waitingItemsTableViewController = new ActivityItemsTableViewController(_activityViewModel.WaitingItems);
            _waitingItemsTableView = _waitingItemsTableViewController.View;

            // With Top gravity and this order each table follows its own header; UpdateView later
            // hides one table through visibility priority.
            _activityStackView.SetViews(new NSView[]
            {
                _processingItemsToggleButtonView,
                _processingItemsTableView,
                _waitingItemsToggleButtonView,
                _waitingItemsTableView
            }, NSStackViewGravity.Top);

            View.AddSubview(_activityStackView);
            View.AddConstraints(new[] {
                NSLayoutConstraint.Create (_activityStackView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Leading,1,0),

                NSLayoutConstraint.Create (_activityStackView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Top,1,0),

                NSLayoutConstraint.Create (_activityStackView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Trailing,1,0),

                NSLayoutConstraint.Create (_activityStackView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                    View, NSLayoutAttribute.Bottom,1,0),

                // 41 points in height for header toggles
                NSLayoutConstraint.Create (_processingItemsToggleButtonView, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute,1, 41),

                NSLayoutConstraint.Create (_waitingItemsToggleButtonView, NSLayoutAttribute.Height, NSLayoutRelation.Equal,
                    null, NSLayoutAttribute.NoAttribute,1, 41),

            });

            // The panel starts with the processing section expanded and the waiting table hidden,
            // before any mode value arrives from the view model.
            UpdateView(ActivityDisplayMode.Processing);
        }

        void WireEvents()
        {
            _scope = new CompositeDisposable();
            // Each reported display mode is applied on the main thread, because UpdateView touches
            // views and layout.
            _activityViewModel
                .ObservableForPropertyValue(x => x.ActivityDisplayMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(UpdateView)
                .WithScope(_scope);

            // CombineLatest emits only after both counts have produced a value, then on every
            // change of either. The combined values are ignored because UpdateStatsView rereads
            // counts and sizes from the view model, so a change in size alone does not refresh the
            // text.
            Observable
                .CombineLatest(
                 new[] { _activityViewModel.ObservableForPropertyValue(x => x.ProcessingItemsRemainingCount),
                 _activityViewModel.ObservableForPropertyValue(x => x.WaitingItemsRemainingCount)})
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(counts =>
                 {

                     UpdateStatsView();
                 }).WithScope(_scope);
            // The click handlers do not update the view themselves; UpdateView runs only when the
            // ActivityDisplayMode change comes back through the first subscription.
            _waitingItemsToggleButtonView
                .Clicked
                .AsObservable()
                .Subscribe(_ =>
                {
                    _activityViewModel.ChangeActivityDisplayModeCommand.Execute(ActivityDisplayMode.Waiting);
                })
                .WithScope(_scope);
            _processingItemsToggleButtonView
                .Clicked
                .AsObservable()
                .Subscribe(_ =>
                {
                    _activityViewModel.ChangeActivityDisplayModeCommand.Execute(ActivityDisplayMode.Processing);
                })
                .WithScope(_scope);

        }

        /// <summary>
        /// For a count above zero, the shared format gets the count as its first argument and the
        /// FileSize text of the byte total as its second. A count of zero clears the label, so an
        /// emptied section shows only its header text.
        /// </summary>
        void UpdateStatsView()
        {
            _processingItemsToggleButtonView.InfoText = _activityViewModel.ProcessingItemsRemainingCount > 0 ? 
                string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_activitywindow_remaining_items_format, 
                              _activityViewModel.ProcessingItemsRemainingCount, 
                              new FileSize(_activityViewModel.ProcessingItemsRemainingSizeInBytes).ToString()): 
                string.Empty;

            _waitingItemsToggleButtonView.InfoText = _activityViewModel.WaitingItemsRemainingCount > 0 ?
                string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_activitywindow_remaining_items_format,
                              _activityViewModel.WaitingItemsRemainingCount,
                              new FileSize(_activityViewModel.WaitingItemsRemainingSizeInBytes).ToString()) :
                string.Empty;
        }

        /// <summary>
        /// NSStackView treats priority 1000 as must-hold and 0 as not visible, so only the active
        /// section's table is shown and the other section collapses to its header. A mode matching
        /// neither case leaves both headers and tables as they were.
        /// </summary>
        private void UpdateView(ActivityDisplayMode displayMode)
        {
            switch (displayMode)
            {
                case ActivityDisplayMode.Processing:
                    _processingItemsToggleButtonView.Activate();
                    _waitingItemsToggleButtonView.Deactivate();
                    _activityStackView.SetVisibilityPriority(1000, _processingItemsTableView);
                    _activityStackView.SetVisibilityPriority(0, _waitingItemsTableView);
                    break;
                case ActivityDisplayMode.Waiting:
                    _waitingItemsToggleButtonView.Activate();
                    _processingItemsToggleButtonView.Deactivate();
                    _activityStackView.SetVisibilityPriority(1000, _waitingItemsTableView);
                    _activityStackView.SetVisibilityPriority(0, _processingItemsTableView);
                    break;
            }

            // Applies the new visibility at once instead of on the next layout pass.
            View.LayoutSubtreeIfNeeded();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The scope is disposed before the views, so no pending notification reaches a
                // view already being torn down.
                _scope?.Dispose();

                _activityStackView?.Dispose();
                _processingItemsToggleButtonView?.Dispose();
                _processingItemsTableView?.Dispose();
                _waitingItemsToggleButtonView?.Dispose();
                _waitingItemsTableView?.Dispose();
            }

            // References are cleared whether or not disposing is true.
            _scope = null;

            _activityStackView = null;
            _processingItemsToggleButtonView = null;
            _processingItemsTableView = null;
            _waitingItemsToggleButtonView = null;
            _waitingItemsTableView = null;

            base.Dispose(disposing);
        }
    }
}
