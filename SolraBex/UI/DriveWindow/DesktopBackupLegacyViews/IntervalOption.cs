/*
 * Nine options with implicit values from 0 (Immediate) to 8 (OneWeek) in declared order, so
 * reordering them changes those values.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public enum IntervalOption
    {
        Immediate,
        FiveMinutes,
        TenMinutes,
        ThirtyMinutes,
        OneHour,
        ThreeHours,
        SixHours,
        OneDay,
        OneWeek,
    }
}
