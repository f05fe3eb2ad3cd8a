/*
 * Why a target type is unknown: none, not found, or permissions.
 */
namespace Amazon.CloudDrive.Services
{
    public enum TargetTypeUnknownReason
    {
        None,
        NotFound,
        Permissions
    }
}
