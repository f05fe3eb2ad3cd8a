/*
 * Maps each conflict resolution to the string the cloud service expects in a request's
 * conflictResolution field.
 */
namespace Amazon.CloudDrive.Services
{
    public static class CloudDriveConflictResolutionExtensions
    {
        /// <summary>
        /// The value the service takes for conflictResolution, e.g. RenameExisting gives
        /// "RENAME_EXISTING".
        /// </summary>
        public static string GetServiceValue(this CloudDriveConflictResolution resolution)
        {
            switch (resolution)
            {
                case CloudDriveConflictResolution.Rename:
                    return "RENAME";
                case CloudDriveConflictResolution.RenameExisting:
                    return "RENAME_EXISTING";
                case CloudDriveConflictResolution.Overwrite:
                    return "OVERWRITE";
                // Any member not listed above, and any undefined numeric value cast to the enum,
                // falls here and sends "NONE".
                default:
                    return "NONE";
            }
        }
    }
}
