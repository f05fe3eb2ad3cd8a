/*
 * Drives a paged photo strip for one year of the this-day view. LoadView builds
 * ThisDayPhotoCollectionView from the shared ThisDayPhotoViewModel, then WireEvents subscribes to
 * view-model changes and to the view's page buttons and arrow keys, handling each on the main
 * thread. The view holds the paging state: StartPhotoIndex is the absolute index of the first
 * shown photo and SelectedIndex the absolute index of the selected one. The view model holds, per
 * year, how many thumbnails and node ids are loaded. Page moves shift StartPhotoIndex by half the
 * displayed count, and arrow keys move SelectedIndex by one and turn the page when it leaves the
 * shown window.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;
using Foundation;
using ReactiveUI;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
    public class ThisDayPhotoCollectionViewController : NSViewController
    {
        /// <summary>
        /// Holds every subscription made in WireEvents so Dispose can end them together.
        /// </summary>
        private CompositeDisposable _scope;
        private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;

        public ThisDayPhotoCollectionViewController([NullGuard.NotNull] ThisDayPhotoViewModel thisDayPhotoViewModel)
        {
            this._thisDayPhotoViewModel = thisDayPhotoViewModel ?? throw new ArgumentNullException(nameof(thisDayPhotoViewModel));
            _scope = new CompositeDisposable();
        }

        public new ThisDayPhotoCollectionView View => base.View as ThisDayPhotoCollectionView;

        public override void LoadView()
        {
            // The view must exist before WireEvents runs, because that method subscribes to
            // observables exposed by View; with no view there, those calls would throw.
            base.View = new ThisDayPhotoCollectionView(_thisDayPhotoViewModel);
            View.AddButtons();
            WireEvents();
            ViewDidLoad();
        }

        public override void ViewDidLoad()
        {
            // Registers the card item class under this identifier so the collection view can
            // create cards for it.
            View.RegisterClassForItem(typeof(ThisDayPhotoCardItem), "ThisDayPhotoCardIdentifier");
            base.ViewDidLoad();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both the view and the subscriptions are released only on an explicit dispose,
                // not from the finalizer path.
                View?.Dispose();
                _scope?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void WireEvents()
        {
            // A change of SelectedYearIndex redraws only when it names the year this strip shows,
            // so other years' changes are ignored.
            _thisDayPhotoViewModel.ObservableForPropertyValue(vm => vm.SelectedYearIndex)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(year =>
                {
                    if (year == View.YearIndex)
                    {
                        View.RefreshDataSource();
                    }
                })
                .WithScope(_scope);

            // The view model reports the index of a card whose thumbnail arrived, and only that
            // card is redrawn.
            _thisDayPhotoViewModel.OnThumbnailCardRefreshed
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(index => View.RefreshThumbnail(index))
                .WithScope(_scope);

            // Switching to another year records it on the view model and restarts paging and
            // selection at the first photo before redrawing.
            _thisDayPhotoViewModel.OnCollectionSwitched
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(year =>
                {
                    _thisDayPhotoViewModel.SelectedYearIndex = year;
                    View.StartPhotoIndex = 0;
                    View.SelectedIndex = 0;
                    View.RefreshDataSource();
                })
                .WithScope(_scope);

            View.PreviousPageButtonClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => PreviousPage())
                .WithScope(_scope);

            View.NextPageButtonClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => NextPage())
                .WithScope(_scope);

            View.LeftArrowPressed
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => SelectPreviousPhoto())
                .WithScope(_scope);

            View.RightArrowPressed
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => SelectNextPhoto())
                .WithScope(_scope);
        }

        /// <summary>
        /// Moves the window back by half a page, clamped at the first photo. For example, with 8
        /// photos shown, a start of 10 becomes 6, and a start of 3 becomes 0 rather than -1.
        /// </summary>
        private void PreviousPage()
        {
            var displayedPhotoNumber = View.GetDisplayedPhotoNumber();
            App.AddBusinessMetric(BusinessMetrics.ThisDayPhotoCollectionNavigateButtonClicked, 1, null, null, null, LogEventLevel.Information);
            App.AddHealthMetric(HealthMetrics.ThisDayView.PhotoCollectionNavigateButtonClicked, 1, null, LogEventLevel.Information);

            // A live selection is turned from a position within the shown window into an absolute
            // index before the window moves, so it survives the shift.
            if (View.SelectionIndexPaths.Count() != 0)
            {
                var selectedIndexPath = View.SelectionIndexPaths.First() as NSIndexPath;
                View.SelectedIndex = (int)selectedIndexPath.Item + View.StartPhotoIndex;
            }

            View.StartPhotoIndex = View.StartPhotoIndex - displayedPhotoNumber / 2 >= 0
                ? View.StartPhotoIndex - displayedPhotoNumber / 2
                : 0;
            View.RefreshDataSource();
        }

        /// <summary>
        /// Moves the window forward by half a page, but only while the window does not yet reach
        /// the last photo. For example, with 20 photos and 8 shown, it moves only while the start
        /// is below 12, so a start of 10 becomes 14.
        /// </summary>
        private void NextPage()
        {
            var displayedPhotoNumber = View.GetDisplayedPhotoNumber();
            App.AddBusinessMetric(BusinessMetrics.ThisDayPhotoCollectionNavigateButtonClicked, 1, null, null, null, LogEventLevel.Information);
            App.AddHealthMetric(HealthMetrics.ThisDayView.PhotoCollectionNavigateButtonClicked, 1, null, LogEventLevel.Information);

            var photoCount = _thisDayPhotoViewModel.ThisDayInfo.PhotoMetadatas[View.YearIndex].PhotoCollection.Count();
            if (View.StartPhotoIndex < photoCount - displayedPhotoNumber)
            {
                if (View.SelectionIndexPaths.Count() != 0)
                {
                    var selectedIndexPath = View.SelectionIndexPaths.First() as NSIndexPath;
                    View.SelectedIndex = (int)selectedIndexPath.Item + View.StartPhotoIndex;
                }

                View.StartPhotoIndex += displayedPhotoNumber / 2;
                View.RefreshDataSource();

                // Requests more thumbnails once the window start is within half a batch of the
                // loaded end. For example, with 20 loaded and a batch of 10, 20 - 5 - 1 = 14, so a
                // start of 14 triggers loading.
                if (_thisDayPhotoViewModel.LoadedThumbnailAmount[View.YearIndex] - _thisDayPhotoViewModel.MaxThumbnailsPerBatch / 2 - 1 <= View.StartPhotoIndex)
                {
                    TryLoadThumbnails();
                }

                // Applies the same half-batch rule to node ids, which are counted and batched
                // separately from thumbnails.
                if (_thisDayPhotoViewModel.LoadedNodeIdAmount[View.YearIndex] - _thisDayPhotoViewModel.MaxNodeIdsPerBatch / 2 - 1 <= View.StartPhotoIndex)
                {
                    TryLoadNodeIds();
                }
            }
        }

        private void TryLoadThumbnails()
        {
            // Loads only while fewer thumbnails are loaded than the year's collection holds.
            if (_thisDayPhotoViewModel.LoadedThumbnailAmount[View.YearIndex] < _thisDayPhotoViewModel.ThisDayInfo.PhotoMetadatas[View.YearIndex].PhotoCollection.Count())
            {
                _thisDayPhotoViewModel.LoadThumbnails.Execute(View.YearIndex);
            }
        }

        private void TryLoadNodeIds()
        {
            // Node ids are bounded by the year's TotalCount rather than by the size of the loaded
            // collection.
            if (_thisDayPhotoViewModel.LoadedNodeIdAmount[View.YearIndex] < _thisDayPhotoViewModel.ThisDayInfo.PhotoMetadatas[View.YearIndex].TotalCount)
            {
                _thisDayPhotoViewModel.LoadNodeIds.Execute(View.YearIndex);
            }
        }

        /// <summary>
        /// Moves the selection one photo back, stopping at index 0.
        /// </summary>
        public void SelectPreviousPhoto()
        {
            // With nothing selected in the view, the window jumps to the last remembered
            // SelectedIndex; otherwise the selection's position is made absolute.
            if (View.SelectionIndexPaths.Count() == 0)
            {
                View.StartPhotoIndex = View.SelectedIndex;
            }
            else
            {
                var selectedIndexPath = View.SelectionIndexPaths.AnyObject as NSIndexPath;
                View.SelectedIndex = (int)selectedIndexPath.Item + View.StartPhotoIndex;
            }

            if (View.SelectedIndex != 0)
            {
                View.SelectedIndex--;
                View.RefreshDataSource();

                // When the new selection falls before the shown window, the window pages back to
                // show it.
                if (View.SelectedIndex < View.StartPhotoIndex)
                {
                    PreviousPage();
                }
            }
        }

        /// <summary>
        /// Moves the selection one photo forward, stopping at the last photo of the year's
        /// collection.
        /// </summary>
        public void SelectNextPhoto()
        {
            if (View.SelectionIndexPaths.Count() == 0)
            {
                View.StartPhotoIndex = View.SelectedIndex;
            }
            else
            {
                var selectedIndexPath = View.SelectionIndexPaths.AnyObject as NSIndexPath;
                View.SelectedIndex = (int)selectedIndexPath.Item + View.StartPhotoIndex;
            }

            if (View.SelectedIndex < _thisDayPhotoViewModel.ThisDayInfo.PhotoMetadatas[View.YearIndex].PhotoCollection.Count() - 1)
            {
                View.SelectedIndex++;
                View.RefreshDataSource();

                // When the new selection is at or past the end of the shown window, the window
                // pages forward. For example, with a start of 8 and 8 shown, selecting 16 pages
                // forward.
                if (View.SelectedIndex >= View.StartPhotoIndex + View.GetDisplayedPhotoNumber())
                {
                    NextPage();
                }
            }
        }
    }
}
