namespace Amazon.CloudDrive.Services {
    /// <summary>
    /// The type of change defined in the syncing engine.
    /// </summary>
    public enum ChangeType {
        /// <summary>
        /// Values are explicit, so inserting a member does not renumber the others. Unknown is set
        /// apart at 99.
        /// </summary>
        None = 0,
        Create = 1,
        Modify = 2,
        Rename = 3,
        Move = 4,
        Delete = 5,
        Conflict = 6,
        NotSelected = 7,
        Ignored = 8,
        Unknown = 99
    }
}
