/*
 * A collection view item that shows one RecentUpload in a RecentPhotoView it creates in LoadView.
 * Refresh checks its arguments and rewires the item. Image path changes call LoadImage, and
 * IsLoading changes drive the spinner, both on the main thread. It also sets a two-line tooltip
 * and makes clicks run the supplied command with the upload. All subscriptions sit in one
 * CompositeDisposable, which is disposed on the next Refresh or in Dispose, so a reused item
 * follows only its latest upload.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    /// <summary>
    /// Custom Collection View Item representing a single photo
    /// </summary>
    public class RecentPhotoViewItem : NSCollectionViewItem
    {
        /// <summary>
        /// Holds every subscription made by the latest Refresh. Disposing it unhooks this item from
        /// the upload and from the view's click stream.
        /// </summary>
        private CompositeDisposable _scope;

        public RecentPhotoViewItem()
        {
        }

        /// <summary>
        /// Handle constructor used by the native runtime when wrapping an existing object.
        /// </summary>
        public RecentPhotoViewItem(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Wire events using a new CompositeDisposable that tracks all subscription. On next call, old CompositeDisposable
        /// is disposed.
        /// </summary>
        /// <param name="recentUpload">Data Class represeting the Upload to view</param>
        /// <param name="clickCommand">Command to fire when image is clicked (usually open the image on the web)</param>
        private void WireEvents(RecentUpload recentUpload, System.Windows.Input.ICommand clickCommand)
        {
            // Dispose older subscriptions (since VM is recycled across item views)
            _scope?.Dispose();
            _scope = new CompositeDisposable();

            // LoadView always installs a RecentPhotoView, so this cast yields it once the view is
            // loaded.
            var recentPhotoView = View as RecentPhotoView;

            // Null or empty paths are dropped, so LoadImage, which rejects null, only receives
            // real paths. Moving to the main-thread scheduler keeps AppKit view updates on the UI
            // thread.
            recentUpload
                .ObservableForPropertyValue(x => x.ImageSource)
                .Where(source => !string.IsNullOrEmpty(source))
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(recentPhotoView.LoadImage)
                .WithScope(_scope);

            recentUpload
                .ObservableForPropertyValue(x => x.IsLoading)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(recentPhotoView.ToggleLoading)
                .WithScope(_scope);

            // The tooltip is built once per Refresh from Creator and UploadTime as two lines
            // joined by Environment.NewLine. Later changes to these properties are not tracked.
            var tooltipBuilder = new System.Text.StringBuilder();
            tooltipBuilder.Append(string.Format(Resources.Strings.clouddrive_desktop_hometab_creator, recentUpload.Creator));
            tooltipBuilder.Append(Environment.NewLine);
            tooltipBuilder.Append(string.Format(Resources.Strings.clouddrive_desktop_hometab_uploaded, recentUpload.UploadTime.ToAgoShortString()));
            recentPhotoView.SetTooltip(tooltipBuilder.ToString());

            // Each click runs the command with this upload as its parameter. The subscription
            // lives in _scope, so a reused item stops triggering the previous upload.
            recentPhotoView.OnClick
                .Subscribe(_ => clickCommand.Execute(recentUpload))
                .WithScope(_scope);
        }

        public void Refresh([NotNull] RecentUpload recentUpload, [NotNull] System.Windows.Input.ICommand clickCommand)
        {
            if (recentUpload == null)
            {
                throw new ArgumentNullException(nameof(recentUpload));
            }

            if (clickCommand == null)
            {
                throw new ArgumentNullException(nameof(clickCommand));
            }

            WireEvents(recentUpload, clickCommand);
        }

        public override CGSize PreferredContentSize => RecentPhotoView.FixedContentSize;

        /// <summary>
        /// Builds the tile view in code instead of loading a nib, and calls ViewDidLoad itself
        /// because base isn't invoked. The ViewLoaded check keeps a second call from replacing the
        /// view.
        /// </summary>
        public override void LoadView()
        {
            if (ViewLoaded)
            {
                return;
            }

            View = new RecentPhotoView();
            ViewDidLoad();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                View?.Dispose();
                _scope?.Dispose();
            }

            _scope = null;
            base.Dispose(disposing);
        }
    }
}
