namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
    using AppKit;
    using Foundation;
    using System.CodeDom.Compiler;
    using Amazon.CloudDrive.Controls;
    using Amazon.CloudDrive.UI.Intents;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Services.Events;
    using Amazon.CloudDrive.UI.Helpers;
    using Amazon.CloudDrive.Resources;
    using Amazon.CloudDrive.UI.SelectiveSync;
    using CoreGraphics;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Amazon.CloudDrive.Services;
    
    partial class OnboardingSetUpSyncViewController
    {
        [Outlet]
        private SolidButton ChooseSelectiveSyncFoldersButton { get; set; }

        [Outlet]
        private NSTextField Header { get; set; }

        [Outlet]
        private OnboardingButton NextButton { get; set; }

        [Outlet]
        private NSTextField SelectiveSyncLabel { get; set; }

        [Outlet]
        private NSTextField Subheader { get; set; }

        [Outlet]
        private NSTextField SyncFolderLabel { get; set; }

        [Outlet]
        private NSPopUpButton SyncFolderPopUpButton { get; set; }

        [Outlet]
        private NSView SyncSettingsContainer { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (ChooseSelectiveSyncFoldersButton != null) {
                ChooseSelectiveSyncFoldersButton.Dispose ();
                ChooseSelectiveSyncFoldersButton = null;
            }

            if (Header != null) {
                Header.Dispose ();
                Header = null;
            }

            if (NextButton != null) {
                NextButton.Dispose ();
                NextButton = null;
            }

            if (SelectiveSyncLabel != null) {
                SelectiveSyncLabel.Dispose ();
                SelectiveSyncLabel = null;
            }

            if (Subheader != null) {
                Subheader.Dispose ();
                Subheader = null;
            }

            if (SyncFolderLabel != null) {
                SyncFolderLabel.Dispose ();
                SyncFolderLabel = null;
            }

            if (SyncFolderPopUpButton != null) {
                SyncFolderPopUpButton.Dispose ();
                SyncFolderPopUpButton = null;
            }

            if (SyncSettingsContainer != null) {
                SyncSettingsContainer.Dispose ();
                SyncSettingsContainer = null;
            }
        }
    }
}
