using AppKit;

namespace Amazon.CloudDrive
{
    public static class Program
    {
        /// <summary>
        /// Starts the framework, hands the app to its delegate and runs the main loop until the
        /// app terminates.
        /// </summary>
        public static void Main(string[] args)
        {
            NSApplication.Init();
            RegisterPlatform();
            NSApplication.SharedApplication.Delegate = new AppDelegate();
            NSApplication.Main(args);
        }

        /// <summary>
        /// What the platform registers on macOS before the app runs.
        /// </summary>
        public static void RegisterPlatform()
        {
            // What the absent SelectiveSyncView nib registers for its outline view's rows.
            NSTableView.NibViews["FolderCell"] = nameof(UI.SelectiveSync.SelectiveSyncTableCellView);
            // Its check box: a switch with the app's check box cell.
            NibLoader.OutletSetup[nameof(UI.SelectiveSync.SelectiveSyncTableCellView) + "." + nameof(UI.SelectiveSync.SelectiveSyncTableCellView.CheckBox)] = box =>
            {
                ((NSButton)box).Cell = (NSButtonCell)NibLoader.Create(nameof(UI.SelectiveSync.SelectiveSyncCheckBoxCell));
                ((NSButton)box).SetButtonType(NSButtonType.Switch);
            };
            // What the absent Onboarding storyboard starts its window on: the page of the first state, Education.
            NSStoryboard.InitialControllers["Onboarding"] = nameof(UI.OnboardingWindow.Controllers.OnboardingEducationViewController);
            // What ReactiveUI's Cocoa platform registers on macOS: work observed on the UI scheduler runs on the
            // main run loop.
            ReactiveUI.RxApp.MainThreadScheduler = Services.Scheduler.MainThreadScheduler;
        }
    }
}
