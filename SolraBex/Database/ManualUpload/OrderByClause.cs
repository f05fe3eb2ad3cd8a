namespace Amazon.CloudDrive.Database.ManualUpload
{
  public enum Order
  {
    Ascending,
    Descending
  }

  public enum ScheduleChangeType
  {
    Unknown,
    Create,
    Modify,
    Delete
  }

  /// <summary>
  /// Persisted as numbers. Reupload is pinned at 99 so that new types added earlier do not shift
  /// it.
  /// </summary>
  public enum UploadType
  {
    Normal,                         // Normal upload either scheduled or manual
    PhotosImport,                   // Special upload type for photos import
    Deduped,                        // Special Flagged records that were skipped due to dedup state
    Reupload = 99,
  }
}
