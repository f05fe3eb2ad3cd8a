/*
 * Lifecycle states of a business metric event, with explicit values 0 through 4.
 */
namespace Amazon.CloudDrive.Diagnostics
{
  public enum BusinessMetricStatus
  {
    None = 0,
    Start = 1,
    Complete = 2,
    Cancel = 3,
    Error = 4
  }
}
