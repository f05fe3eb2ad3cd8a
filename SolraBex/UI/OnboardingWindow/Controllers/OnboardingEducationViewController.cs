/*
 * Shows the last onboarding page. LoadView fills in the header and link labels, wires the Next
 * button to the shared view model's NextCommand, and shows either the sync summary view or the
 * backup summary view. The view model comes from Splat's service locator, so it must be registered
 * before any of the three constructors runs.
 */
using System;

using AppKit;
using Foundation;
using Splat;
using Locator = Splat.Locator;

using Amazon.CloudDrive.Controls;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.UI.OnboardingWindow.Controllers
{
	[Register("OnboardingEducationViewController")]
    public partial class OnboardingEducationViewController : NSViewController
    {
        OnboardingViewModel _onboardingViewModel;
        CompositeDisposable _scope; 

        public OnboardingEducationViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public OnboardingEducationViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public OnboardingEducationViewController() : base("OnboardingEducationView", NSBundle.MainBundle)
        {
            Initialize();
        }

        void Initialize()
        {
            // Every constructor runs this, so the fields are set whether the controller is created
            // from code, from a native handle or from a coder.
            _onboardingViewModel = Locator.Current.GetService<OnboardingViewModel>();
            _scope = new CompositeDisposable();
        }

        public override void LoadView()
        {
            base.LoadView();

            Header.StringValue = Strings.clouddrive_desktop_onboarding_setupcomplete_title;
            SyncFolderLabel.StringValue = "Open your sync folder";
            SyncPreferencesLabel.StringValue = "Preferences and other options";
            SyncDriveOnlineLabel.StringValue = "Open your Amazon Drive online";
            SyncBackupSettingsLabel.StringValue =  "Backup settings";
            BackupSettingsLabel.StringValue = "Backup and sync settings";
            BackupDriveOnlineLabel.StringValue = "Open your Amazon Drive online";
            BackupPreferencesLabel.StringValue = "Preferences and other options";

            // Each click executes NextCommand with the argument 1. The subscription lives in
            // _scope.
            NextButton.AsObservable()
                .Subscribe(_ => _onboardingViewModel.NextCommand.Execute(1))
                .WithScope(_scope);

            // IsSyncEnabled is read only once, here. A later change does not switch the visible
            // view.
            InitializeSubViews(_onboardingViewModel.SyncPage.IsSyncEnabled);
        }

        void InitializeSubViews(bool syncEnabled)
        {
            // Exactly one of the two views is visible: true shows SyncCompleteView, and false
            // shows BackupCompleteView.
            SyncCompleteView.Hidden = !syncEnabled;
            BackupCompleteView.Hidden = syncEnabled;
        }
    }
}
