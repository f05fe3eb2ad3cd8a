/*
 * Why an upload is held back: either no reason, or because its schedule is paused.
 */
namespace Amazon.CloudDrive.Database
{
  public enum UploadSuspendedReason
  {
    None,
    SchedulePaused
  }
}
