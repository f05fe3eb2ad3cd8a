/*
 * Builds the sync setup page. The selective-sync button publishes an intent to show the selective
 * sync window. The pop-up menu shows the current sync folder and turns a pick of its last entry
 * into a ChooseSyncFolderIntent. Next runs the view model's NextCommand. The folder shown follows
 * the sync page's SyncFolderPath, and every subscription is held in _scope until Dispose.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;
using Splat;
using Locator = Splat.Locator;
using System.IO;

using Amazon.CloudDrive.Controls;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Intents.Onboarding;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.SelectiveSync;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
	[Register("OnboardingSetUpSyncViewController")]
    public partial class OnboardingSetUpSyncViewController : NSViewController
    {
        OnboardingViewModel _onboardingViewModel;
        CompositeDisposable _scope;

        NSMenuItem _syncFolderLocationItem;
        NSMenuItem _otherItem;

        public OnboardingSetUpSyncViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public OnboardingSetUpSyncViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public OnboardingSetUpSyncViewController() : base("OnboardingSetUpSyncView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            _onboardingViewModel = Locator.Current.GetService<OnboardingViewModel>();
            _scope = new CompositeDisposable();
        }

        public override void LoadView()
        {
            base.LoadView();

            var syncPage = _onboardingViewModel.SyncPage;

            // The container is made layer-backed first because the border style is applied to its
            // Layer, which a view without a layer does not have.
            SyncSettingsContainer.WantsLayer = true;
            SyncSettingsContainer.CanDrawSubviewsIntoLayer = true;
            SyncSettingsContainer.Layer.UseOnboardingBorderStyle();

            Header.StringValue = Strings.clouddrive_desktop_onboarding_setupsync_title;
            Subheader.StringValue = Strings.clouddrive_desktop_onboarding_setupsync_subtitle;
            SelectiveSyncLabel.StringValue = Strings.clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_title;
            ChooseSelectiveSyncFoldersButton.Title = Strings.clouddrive_desktop_onboarding_setupsync_choose_amazondrive_folders_button;
            ChooseSelectiveSyncFoldersButton.UseOnboardingSecondaryButtonStyle();
            ChooseSelectiveSyncFoldersButton
                .AsObservable()
                .PublishIntent(() => new ShowSelectiveSyncWindowIntent(
                    SelectiveSyncWindowSource.Onboarding, syncPage.SelectiveSyncWindowViewModel))
                .WithScope(_scope);

            SyncFolderLabel.StringValue = Strings.clouddrive_desktop_onboarding_setupsync_choose_sync_folder_title;

            // These items must exist before the SyncFolderPath subscription below. That
            // subscription calls UpdateSyncFolderPath as soon as it is made, and
            // UpdateSyncFolderPath writes to _syncFolderLocationItem.
            _syncFolderLocationItem = new NSMenuItem();
            _otherItem = new NSMenuItem(Strings.clouddrive_desktop_onboarding_setupsync_otheritem_title);

            // Clearing the menu first leaves it with exactly three entries: the folder item, a
            // separator and the "other" item.
            SyncFolderPopUpButton.RemoveAllItems();
            SyncFolderPopUpButton.Menu.AddItem(_syncFolderLocationItem);
            SyncFolderPopUpButton.Menu.AddItem(NSMenuItem.SeparatorItem);
            SyncFolderPopUpButton.Menu.AddItem(_otherItem);

            // The property observable already sends the current path at subscription; StartWith
            // sends it once more.
            syncPage
                .ObservableForPropertyValue(vm => vm.SyncFolderPath)
                .StartWith(syncPage.SyncFolderPath)
                .Subscribe(UpdateSyncFolderPath)
                .WithScope(_scope);

            NextButton.Title = Strings.clouddrive_desktop_onboarding_startsync;
            NextButton.FontSize = 13;

            NextButton.AsObservable()
                .Subscribe(_ => _onboardingViewModel.NextCommand.Execute(1))
                .WithScope(_scope);

            SyncFolderPopUpButton.AsObservable()
                .Where(_ => SyncFolderPopUpButton.SelectedItem == _otherItem)
                .Subscribe(_ =>
                {
                    App.EventService.Publish(new ChooseSyncFolderIntent());
                    // The selection goes back to the folder item so that the pop-up keeps showing
                    // the current folder. A new path reaches the menu only through the
                    // SyncFolderPath subscription.
                    SyncFolderPopUpButton.SelectItem(_syncFolderLocationItem);
                })
                .WithScope(_scope);
        }

        void UpdateSyncFolderPath(string path)
        {
            // The item shows the name and icon of the folder that PathEx.GetParentPath returns for
            // path, with the icon sized to 14 by 15 points. The tooltip holds the full path.
            var parentPath = PathEx.GetParentPath(path);
            _syncFolderLocationItem.Title = System.IO.Path.GetFileName(parentPath);
            _syncFolderLocationItem.Image = NSWorkspace.SharedWorkspace.IconForFile(parentPath);
            _syncFolderLocationItem.Image.Size = new CGSize(14, 15);
            SyncFolderPopUpButton.ToolTip = path;
        }

        protected override void Dispose(bool disposing)
        {
            // The menu items are created in LoadView, so they are still null if the view was
            // never loaded.
            _syncFolderLocationItem?.Dispose();
            _otherItem?.Dispose();
            // Disposing the scope ends every click and property subscription made in LoadView.
            _scope.Dispose();
            base.Dispose(disposing);
        }
    }
}
