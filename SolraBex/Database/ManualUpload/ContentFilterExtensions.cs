/*
 * Decides whether an upload record falls under a content filter. Everything matches all records,
 * image files and their sidecars need the Photos flag, and video files and their sidecars need
 * Videos.
 */
using System;
using Amazon.CloudDrive.Helpers;
using TargetType = Amazon.CloudDrive.Services.TargetType;

namespace Amazon.CloudDrive.Database.ManualUpload {
	public static class ContentFilterExtensions {
		public static bool Matches(this ContentFilter filter, UploadRecord record) {
			if (record == null) throw new ArgumentNullException(nameof(record));
			if (filter == ContentFilter.Everything) return true;
			if (MimeMapping.IsImageType(record.Path) || MimeMapping.IsImageSidecar(record.Path))
				return filter.HasFlag(ContentFilter.Photos);
			if ((MimeMapping.IsVideoType(record.Path) || MimeMapping.IsVideoSidecar(record.Path)))
				return filter.HasFlag(ContentFilter.Videos);
			// A path that is neither image nor video fails every filter except Everything.
			return false;
		}
	}
}
