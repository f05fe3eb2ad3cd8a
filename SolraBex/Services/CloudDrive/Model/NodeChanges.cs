using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// Body of a node PATCH or move request; the property names are the JSON names.
    /// </summary>
    public interface INodeChange
    {
    }

    [UsedImplicitly(ImplicitUseTargetFlags.Members)]
    public class RenameFileNodeChanges : INodeChange
    {
        public string name { get; set; }

        /// <summary>A CloudDriveConflictResolution service value.</summary>
        public string conflictResolution { get; set; }
    }

    [UsedImplicitly(ImplicitUseTargetFlags.Members)]
    public class MoveFolderNodeChanges : INodeChange
    {
        public string fromParent { get; set; }

        public string childId { get; set; }
    }

    [UsedImplicitly(ImplicitUseTargetFlags.Members)]
    public class MoveFileNodeChanges : MoveFolderNodeChanges
    {
        public string conflictResolution { get; set; }
    }
}
