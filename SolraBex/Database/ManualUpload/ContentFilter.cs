/*
 * Enums that pick which kinds of content are included or deduplicated, plus a small or large
 * file-size bucket.
 */
using System;

namespace Amazon.CloudDrive.Database.ManualUpload
{
  [Flags]
  public enum ContentFilter
  {
    None = 0,
    /// <summary>
    /// The flag values start at 2, so bit 1 is never used, and None (0) selects no kind.
    /// </summary>
    Photos = 2,
    Videos = 4,
    Other = 8,
    PhotosAndVideo = Photos | Videos,
    Everything = Photos | Videos | Other
  }

  [Flags]
  public enum DeduplicateOptions
  {
    None = 0,
    Photos = 2,
    Videos = 4,
    PhotosAndVideos = Photos | Videos
  }

  public enum FileSizeFilter
  {
    SmallFile,
    LargeFile,
  }
}
