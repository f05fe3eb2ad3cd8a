namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
    using System.CodeDom.Compiler;

    using Amazon.CloudDrive.Controls;
    using AppKit;
    using Foundation;

    partial class OnboardingEducationViewController
    {
        [Outlet]
        private NSView BackupCompleteView { get; set; }

        [Outlet]
        private NSTextField BackupDriveOnlineLabel { get; set; }

        [Outlet]
        private NSTextField BackupPreferencesLabel { get; set; }

        [Outlet]
        private NSTextField BackupSettingsLabel { get; set; }

        [Outlet]
        private NSTextField Header { get; set; }

        [Outlet]
        private OnboardingButton NextButton { get; set; }

        [Outlet]
        private NSTextField SyncBackupSettingsLabel { get; set; }

        [Outlet]
        private NSView SyncCompleteView { get; set; }

        [Outlet]
        private NSTextField SyncDriveOnlineLabel { get; set; }

        [Outlet]
        private NSTextField SyncFolderLabel { get; set; }

        [Outlet]
        private NSTextField SyncPreferencesLabel { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (Header != null) {
                Header.Dispose ();
                Header = null;
            }

            if (SyncCompleteView != null) {
                SyncCompleteView.Dispose ();
                SyncCompleteView = null;
            }

            if (SyncFolderLabel != null) {
                SyncFolderLabel.Dispose ();
                SyncFolderLabel = null;
            }

            if (SyncPreferencesLabel != null) {
                SyncPreferencesLabel.Dispose ();
                SyncPreferencesLabel = null;
            }

            if (SyncDriveOnlineLabel != null) {
                SyncDriveOnlineLabel.Dispose ();
                SyncDriveOnlineLabel = null;
            }

            if (SyncBackupSettingsLabel != null) {
                SyncBackupSettingsLabel.Dispose ();
                SyncBackupSettingsLabel = null;
            }

            if (BackupCompleteView != null) {
                BackupCompleteView.Dispose ();
                BackupCompleteView = null;
            }

            if (BackupSettingsLabel != null) {
                BackupSettingsLabel.Dispose ();
                BackupSettingsLabel = null;
            }

            if (BackupDriveOnlineLabel != null) {
                BackupDriveOnlineLabel.Dispose ();
                BackupDriveOnlineLabel = null;
            }

            if (BackupPreferencesLabel != null) {
                BackupPreferencesLabel.Dispose ();
                BackupPreferencesLabel = null;
            }

            if (NextButton != null) {
                NextButton.Dispose ();
                NextButton = null;
            }
        }
    }
}
