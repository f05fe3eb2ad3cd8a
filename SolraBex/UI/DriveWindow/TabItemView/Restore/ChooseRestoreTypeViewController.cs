/*
 * Builds the restore screen where the user picks what to download: folders always, and albums only
 * when the view model's AlbumDownloadsEnabled is true at construction. Construction creates the
 * root view, adds the header, folder button and cancel button, then the optional album button with
 * a matching header text and layout, and finally subscribes to the view model. The cancel button
 * is shown only while ForceEmptyState is true, and clicking it sets ForceEmptyState to false,
 * which hides it again through the first subscription. Button clicks are exposed as observables
 * for the owner to subscribe to. Subscriptions live in _scope and are released in Dispose together
 * with the subviews.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Controls.Buttons;
using Amazon.CloudDrive.UI.DriveWindow.RestoreTab;
using Amazon.CloudDrive.UI.Helpers;
using CoreGraphics;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Restore
{
    public class ChooseRestoreTypeViewController : NSViewController
    {
        #region Constants

        /// <summary>
        /// Loaded once and shared by every instance of this controller.
        /// </summary>
        private static readonly NSImage DownloadFolderIcon = NSImage.ImageNamed("folder-icon-blue104");
        private static readonly NSImage DownloadAlbumIcon = NSImage.ImageNamed("albums-icon-127");

        #endregion

        #region Data Members

        [NotNull]
        private readonly RestoreTabViewModel _restoreTabViewModel;
        /// <summary>
        /// Holds both subscriptions made in WireEvents so Dispose can end them together.
        /// </summary>
        private CompositeDisposable _scope;

        private NSTextField _restoreHeaderView;
        private PhotosButton _downloadFoldersButton;
        private PhotosButton _downloadAlbumsButton;
        private DriveButton _cancelButton;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws ArgumentNullException on a null view model. All subviews and subscriptions exist
        /// once the constructor returns.
        /// </summary>
        public ChooseRestoreTypeViewController([NotNull] RestoreTabViewModel restoreTabViewModel)
        {
            if (restoreTabViewModel == null)
            {
                throw new ArgumentNullException(nameof(restoreTabViewModel), @"[NullGuard] restoreTabViewModel is null.");
            }

            _restoreTabViewModel = restoreTabViewModel;
            Initialize();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns null after Dispose has cleared the button field.
        /// </summary>
        public IObservable<Unit> DownloadFilesAndFoldersButton => _downloadFoldersButton?.AsObservable();

        /// <summary>
        /// Null when album downloads were disabled at construction, because the album button is
        /// then never created, and also after Dispose.
        /// </summary>
        [CanBeNull]
        public IObservable<Unit> DownloadAlbumsButton => _downloadAlbumsButton?.AsObservable();

        #endregion

        #region Private Methods

        private void Initialize()
        {
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(ChooseRestoreTypeViewController)
            };

            // Must run before WireEvents, which subscribes to _cancelButton and would otherwise
            // hit a null field.
            CreateAndAddViews();
            
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            // Order matters: AddAlbumDownloadOption sets the header text and anchors its
            // constraints to the header and folder button created here.
            AddCommonViews();
            AddAlbumDownloadOption();
        }

        private void AddCommonViews()
        {
            _restoreHeaderView = new NSTextField
            {
                Font = NSFont.SystemFontOfSize(20),
                Editable = false,
                Bordered = false,
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_restoreHeaderView),
                LineBreakMode = NSLineBreakMode.ByWordWrapping,
                TextColor = UIExtensions.LightFontColor,
                Alignment = NSTextAlignment.Center
            };

            _downloadFoldersButton = new ChooseRestoreTypeButton
            {
                Image = DownloadFolderIcon,
                Title = Strings.clouddrive_desktop_restore_downloadfolder,
                ImageSize = new CGSize(104, 75),
                FontSize = 13
            };

            _cancelButton = DriveButton.SecondaryButton(Strings.clouddrive_desktop_cancel);
            // Set from the current value here; the subscription in WireEvents keeps it in step
            // with later changes.
            _cancelButton.Hidden = !_restoreTabViewModel.ForceEmptyState;

            View.AddSubview(_restoreHeaderView);
            View.AddSubview(_downloadFoldersButton);
            View.AddSubview(_cancelButton);

            // The header is 352 wide, centered, 49 from the top. The cancel button sits 62 below
            // the folder button. The folder button's own position is added in
            // AddAlbumDownloadOption.
            View.AddConstraints(
                NSLayoutConstraint.Create(_restoreHeaderView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_restoreHeaderView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 49),
                NSLayoutConstraint.Create(_restoreHeaderView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 352),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_cancelButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _downloadFoldersButton, NSLayoutAttribute.Bottom, 1, 62)
                );
        }

        private void AddAlbumDownloadOption()
        {
            // With a single option, the folder button sits 75 below the header and is centered
            // under it.
            if (!_restoreTabViewModel.AlbumDownloadsEnabled)
            {
                _restoreHeaderView.StringValue = Strings.clouddrive_desktop_clouddrivepicker_download_selectfoldermessage;

                View.AddConstraints(
                    NSLayoutConstraint.Create(_downloadFoldersButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.Bottom, 1, 75),
                    NSLayoutConstraint.Create(_downloadFoldersButton, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.CenterX, 1, 0)
                );
            }
            else
            {
                _restoreHeaderView.StringValue = Strings.clouddrive_desktop_restore_header;
                _downloadAlbumsButton = new ChooseRestoreTypeButton
                {
                    Image = DownloadAlbumIcon,
                    Title = Strings.clouddrive_desktop_restore_downloadalbum,
                    ImageSize = new CGSize(127, 75),
                    FontSize = 13
                };

                View.AddSubview(_downloadAlbumsButton);
                // Two options: the folder button's trailing edge sits 36 left of center and the
                // album button's leading edge 36 right of it, a 72 point gap. With both buttons
                // 216 wide, the pair spans 504. Their tops are aligned.
                View.AddConstraints(
                    NSLayoutConstraint.Create(_downloadFoldersButton, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.CenterX, 1, -36),
                    NSLayoutConstraint.Create(_downloadFoldersButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.Bottom, 1, 75),
                    NSLayoutConstraint.Create(_downloadAlbumsButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _restoreHeaderView, NSLayoutAttribute.CenterX, 1, 36),
                    NSLayoutConstraint.Create(_downloadAlbumsButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _downloadFoldersButton, NSLayoutAttribute.Top, 1, 0)
                );
            }
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();
            // Moved to the main scheduler because the handler changes a view.
            _restoreTabViewModel.ObservableForPropertyValue(x => x.ForceEmptyState)
                                .ObserveOn(RxApp.MainThreadScheduler)
                                .Subscribe((shouldShowCancelButton) =>
                                           {
                                               _cancelButton.Hidden = !shouldShowCancelButton;
                                           })
                                .WithScope(_scope);

            _cancelButton.AsObservable()
                         .ObserveOn(RxApp.MainThreadScheduler)
                         .Subscribe(_ =>
                                    {
                                        // Setting false feeds back through the ForceEmptyState
                                        // subscription above, which hides the cancel button.
                                        _restoreTabViewModel.ForceEmptyState = false;
                                    })
                         .WithScope(_scope);
        }

        #endregion

        /// <summary>
        /// Subviews and subscriptions are disposed only when disposing is true. The fields are
        /// cleared in both cases, so the public observable properties return null afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _restoreHeaderView?.Dispose();
                _downloadFoldersButton?.Dispose();
                _downloadAlbumsButton?.Dispose();
                _cancelButton?.Dispose();
            }

            _scope = null;
            _restoreHeaderView = null;
            _downloadFoldersButton = null;
            _downloadAlbumsButton = null;
            _cancelButton = null;

            base.Dispose(disposing);
        }
    }
}
