/*
 * Reports two onboarding facts from delegates that are called again on every read, so each answer
 * reflects current state. Onboarding counts as complete only when the stored onboarding version
 * equals 2. Sync counts as configured only when the sync folder exists and is valid. If either
 * delegate returns null, the answer is false.
 */
using System;
namespace Amazon.CloudDrive.UI.OnboardingWindow
{
    public class OnboardingInfo : IOnboardingInfo
    {
        private readonly Mutable<ICustomerSettings> _getCustomerSettings;
        private readonly Mutable<IAppSyncFolder> _getSyncFolder;

        public OnboardingInfo(Mutable<ICustomerSettings> customerSettings, Mutable<IAppSyncFolder> syncFolder)
        {
            if (customerSettings == null)
                throw new ArgumentNullException(nameof(customerSettings));
            if (syncFolder == null)
                throw new ArgumentNullException(nameof(syncFolder));
            _getCustomerSettings = customerSettings;
            _getSyncFolder = syncFolder;
        }

        public static readonly int LatestOnboardingVersion = 2;

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        int IOnboardingInfo.LatestOnboardingVersion => LatestOnboardingVersion;

        public bool IsOnboardingComplete => _getCustomerSettings()?.OnboardingVersion == LatestOnboardingVersion;

        public bool IsSyncConfigured => _getSyncFolder()?.ExistsAndValid() ?? false;
    }
}
