using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Intervals;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Represents user account data including size and availability which can be used for storage services.
    /// </summary>
    public class AccountInfo : ReactiveLiteObject, IAccountInfo
    {
        private readonly string[] _unlimitedEverythingPlans;
        private readonly Range<double> _nearQuotaRange;
        private readonly Range<double> _nearQuotaBytes;
        private readonly string[] _unlimitedPhotosPlans;

        private long _quota;
        private DateTimeOffset? _accountInfoLastUpdated;
        private string _accountName;
        private string _avatarPath;
        private string _accountHyperLinkText;
        private long _available;
        private bool _recognitionEnabled;
        private AccountInfoStatus _status;

        /// <summary>Creates a new account info.</summary>
        /// <param name="appSettings">Application settings for determining near quota.</param>
        public AccountInfo([NotNull] IAppSettings appSettings)
        {
            if (appSettings is null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            _accountHyperLinkText = Strings.clouddrive_desktop_youraccount_yourstoragetitle;
            // Near quota by percentage: used percent between the configured value and 100.
            _nearQuotaRange = new Range<double>(appSettings.NearQuotaValueInPercent, 100);
            // Near quota by bytes: available bytes between zero and the configured byte threshold.
            _nearQuotaBytes = new Range<double>(0, appSettings.NearQuotaValueInBytes);
            // CDSPB00001 also appears as the Prime benefit ID checked in HasPrimeBenefit.
            _unlimitedPhotosPlans = new[] {@"CDSPB00001", @"CDSPUS0002", @"CDSPUS0000", @"CDSPUS0003", @"CDSPUS0001"};
            // Every unlimited-everything plan is also in the unlimited-photos list, so unlimited
            // everything implies unlimited photos.
            _unlimitedEverythingPlans = new[] {@"CDSPUS0002", @"CDSPUS0000"};
        }

        // ---- IAccountInfo/AccountInfo ----

        /// <summary>
        /// Total quota of the account in number of bytes.
        /// </summary>
        public long Quota
        {
            get { return _quota; }
            set { this.RaiseAndSetIfChanged(ref _quota, value); }
        }

        public long Available
        {
            get { return _available; }
            set { this.RaiseAndSetIfChanged(ref _available, value); }
        }

        public string AccountName
        {
            get { return _accountName; }
            set { this.RaiseAndSetIfChanged(ref _accountName, value); }
        }

        public string AvatarPath
        {
            get { return _avatarPath; }
            set { this.RaiseAndSetIfChanged(ref _avatarPath, value); }
        }

        public bool RecognitionEnabled
        {
            get { return _recognitionEnabled; }
            set { this.RaiseAndSetIfChanged(ref _recognitionEnabled, value); }
        }

        public string AccountHyperLinkText
        {
            get { return _accountHyperLinkText; }
            set { this.RaiseAndSetIfChanged(ref _accountHyperLinkText, value); }
        }

        public DateTimeOffset? AccountInfoLastUpdated
        {
            get { return _accountInfoLastUpdated; }
            private set { this.RaiseAndSetIfChanged(ref _accountInfoLastUpdated, value); }
        }

        /// <summary>
        /// Account Info status.
        /// Able: Account has available space and its quota won't exceed in the near future.
        /// NearQuota: Account is about to exceed the quota in the near future.
        /// OverQuota: Account exceeded the quota, sync using cloud drive won't work, need to increase the quota or delete files.
        /// </summary>
        public AccountInfoStatus Status
        {
            get { return _status; }
            set { this.RaiseAndSetIfChanged(ref _status, value); }
        }

        public string QuotaLastUpdatedText => string.Format(Strings.clouddrive_desktop_youraccount_lastupdatedformat,
            (AccountInfoLastUpdated ?? DateTimeOffset.MinValue).ToAgoShortString());

        public string StorageHelpText
        {
            get
            {
                if (!HasPrimeBenefit)
                {
                    return Strings.clouddrive_desktop_youraccount_nonprimecustomers_storagetooltip;
                }

                return Strings.clouddrive_desktop_youraccount_primecustomers_storagetooltip;
            }
        }

        public string StorageHelpSubTextHyperLinkText => Strings.clouddrive_desktop_youraccount_primecustomers_storagetooltip_subtext;

        public bool ShouldShowUpgradeOption => IsOverQuota || IsNearQuota;

        // ---- Computed Quota's ----

        public long UsedQuota => Quota - Available;

        /// <summary>
        /// Never over quota until the account info has been fetched once, so the zero defaults do
        /// not show as a full account.
        /// </summary>
        public bool IsOverQuota => AccountInfoLastUpdated.HasValue && Available <= 0;

        public bool IsNearQuota
        {
            get
            {
                // Over quota and near quota are exclusive; over quota wins.
                if (IsOverQuota)
                {
                    return false;
                }

                // Below one terabyte the near quota check is based on the used percentage, above it on the available bytes.
                if (Quota < Constants.OneTeraByte)
                {
                    // Example: Quota 100 GB, Available 10 GB gives 90 percent used. A Quota of
                    // zero gives NaN, and then falls to the range check.
                    var percentUsed = ((double)UsedQuota / Quota) * 100d;
                    return _nearQuotaRange.IsWithinRange(percentUsed);
                }

                // Example: with a 2 TB quota and a 50 GB threshold, 40 GB available counts as near
                // quota; percentages are ignored at this size.
                return _nearQuotaBytes.IsWithinRange(Available);
            }
        }

        /// <summary>
        /// List of user's subscriptions.
        /// </summary>
        public IReadOnlyList<Subscription> Subscriptions { get; set; }

        // ---- Subscription Info ----

        /// <summary>
        /// Indicates if the user has Prime active.
        /// </summary>
        public bool HasPrimeBenefit =>
            Benefits?.Any(b => b.expiration > DateTimeOffset.UtcNow && b.benefit == @"CDSPB00001") ?? false;

        /// <summary>
        /// Indicates if the user has unlimited photos.
        /// </summary>
        public bool HasUnlimitedPhotos =>
            HasPrimeBenefit || (Plans?.Any(p => _unlimitedPhotosPlans.Contains(p)) ?? false);

        /// <summary>
        /// Indicates if the user has unlimited everything.
        /// </summary>
        public bool HasUnlimitedEverything => Plans?.Any(p => _unlimitedEverythingPlans.Contains(p)) ?? false;

        /// <summary>
        /// List of user's benefits/packages.
        /// </summary>
        public IReadOnlyList<Benefit> Benefits { get; set; }

        /// <summary>
        /// List of agile user's plans.
        /// </summary>
        public IReadOnlyList<string> Plans { get; set; }

        /// <summary>
        /// Updates the last time we fetched the account info.
        /// </summary>
        public void UpdateAccountInfoLastUpdated()
        {
            // Setting the timestamp is what enables IsOverQuota, so it must happen before the
            // notifications below are raised.
            AccountInfoLastUpdated = DateTimeOffset.Now;

            // These are computed properties with no setters, so bindings learn of changes only
            // through these explicit notifications.
            RaisePropertyChanged(nameof(HasPrimeBenefit));
            RaisePropertyChanged(nameof(ShouldShowUpgradeOption));
            RaisePropertyChanged(nameof(UsedQuota));
        }
    }
}
