/*
 * Classifies content kinds; None is zero, the default for unset values.
 */
namespace Amazon.CloudDrive.Database
{
    public enum ContentType
    {
        None,
        Image,
        Video,
        Sidecar,
        Other
    }
}
