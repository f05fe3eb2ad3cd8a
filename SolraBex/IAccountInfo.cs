/*
 * Declares a read-only view of the account's quota, plans, benefits, subscriptions, display texts
 * and status, with one update method. Alongside it sit enums for file size units, crash handling
 * and startup reasons.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive
{
   public interface IAccountInfo
   {
      long Quota { get; }
      long Available { get; }
      string AccountName { get; }
      string AvatarPath { get; }
      bool RecognitionEnabled { get; }
      bool HasUnlimitedPhotos { get; }
      bool HasPrimeBenefit { get; }
      bool HasUnlimitedEverything { get; }
      IReadOnlyList<Benefit> Benefits { get; }
      IReadOnlyList<string> Plans { get; }
      long UsedQuota { get; }
      bool IsOverQuota { get; }
      bool IsNearQuota { get; }
      bool ShouldShowUpgradeOption { get; }
      IReadOnlyList<Subscription> Subscriptions { get; }

      DateTimeOffset? AccountInfoLastUpdated { get; }
      string AccountHyperLinkText { get; }
      string QuotaLastUpdatedText { get; }
      string StorageHelpText { get; }
      string StorageHelpSubTextHyperLinkText { get; }
      AccountInfoStatus Status { get; }

      void UpdateAccountInfoLastUpdated();
   }

   /// <summary>
   /// Backed by long because TeraBytes, 1024 to the fourth power, exceeds int. Each unit is 1024
   /// times the last, so 3221225472 bytes divided by (long)GigaBytes gives 3.
   /// </summary>
   public enum FileSizeUnit : long
   {
      Bytes = 1,
      KiloBytes = 1024,
      MegaBytes = 1048576,
      GigaBytes = 1073741824,
      TeraBytes = 1099511627776,
   }

   /// <summary>
   /// RestartApp is 0, so it is the value with no flag set, and HasFlag(RestartApp) is true for
   /// every value. ExitApp | ShowCrash gives 6.
   /// </summary>
   [Flags]
   public enum CrashSetting
   {
      RestartApp = 0x0,
      ExitApp = 0x2,
      ShowCrash = 0x4,
   }

   /// <summary>
   /// Not marked Flags and numbered 0 to 11 in order, so values cannot be combined: Installed (1) |
   /// Updated (2) gives 3, which is AutoStart.
   /// </summary>
   public enum AppStartupFlags
   {
      None,
      Installed,
      Updated,
      AutoStart,
      Restart,
      StartMenu,
      Desktop,
      AutoPlay,
      TrayActive,
      TrayInactive,
      Testing,
      RestartFromSignout,
   }
}
