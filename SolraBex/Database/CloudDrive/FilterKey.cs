namespace Amazon.CloudDrive.Database.CloudDrive
{
    /// <summary>Field names of the node list filter, as in "kind:FILE AND status:AVAILABLE".</summary>
    public static class FilterKey
    {
        public const string Kind = "kind";
        public const string Status = "status";
    }
}
