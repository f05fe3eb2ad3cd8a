/*
 * Records a home-tab click as a health metric pivoted on the page and as a business metric, then
 * performs the action. The action is either opening a link through the launch command or
 * publishing a user intent on the event service. Metrics are recorded before the action runs, so a
 * click is counted even if executing or publishing then throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.HomeTab
{
    public static class HomeTabExtensions
    {
        /// <summary>
        /// The business metric takes eventTag as its tag and the page name as its source; pageName
        /// is an enum, so it needs no null check.
        /// </summary>
        public static void OpenHomeTabLink(
            [NotNull] this LaunchCloudDriveLinkCommand command,
            [NotNull] CloudDriveLink cloudDriveLink,
            [NotNull] string eventTag,
            Pivots.HomeTabEvent pageName)
        {
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (cloudDriveLink == null) throw new ArgumentNullException(nameof(cloudDriveLink));
            if (eventTag == null) throw new ArgumentNullException(nameof(eventTag));

            App.AddHealthMetricWithPivot(HealthMetrics.HomeTab.Click, pageName, 1, null, LogEventLevel.Information);

            App.AddBusinessMetric(BusinessMetrics.HomeTabClick, 1L, eventTag, pageName.ToString(), null,
                LogEventLevel.Information);

            command.Execute(cloudDriveLink);
        }

        /// <summary>
        /// Here the enum value is both the health pivot and, by name, the business tag, with no
        /// source page, unlike OpenHomeTabLink.
        /// </summary>
        public static void ExecuteHomeTabIntent(
            [NotNull] this IEventService eventService,
            [NotNull] UserIntentEvent intent,
            Pivots.HomeTabEvent eventTag)
        {
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (intent == null) throw new ArgumentNullException(nameof(intent));

            App.AddHealthMetricWithPivot(HealthMetrics.HomeTab.Click, eventTag, 1, null, LogEventLevel.Information);

            App.AddBusinessMetric(BusinessMetrics.HomeTabClick, 1L, eventTag.ToString(), null, null,
                LogEventLevel.Information);

            // Publishing is the last step, so whatever handles the intent runs after both metrics
            // are recorded.
            eventService.Publish(intent);
        }
    }
}
