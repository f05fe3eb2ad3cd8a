/*
 * Reasons a compatibility check can report: none, operating system, or .NET runtime.
 */
namespace Amazon.CloudDrive.Services.CloudDrive
{
    public enum IncompatibilityReason
    {
        None,
        OS,
        DotNet
    }
}
