/*
 * Says whether an id is a node id or local id.
 */
namespace Amazon.CloudDrive.Services {
    public enum CloudDriveIdType {
        NodeId,
        LocalId
    }
}
