/*
 * Maps a service status string to a MultipartUploadStatus member by comparing it, ignoring case,
 * with each member's EnumMember value rather than its C# name.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    public static class MultipartUploadStatusParser
    {
        /// <summary>
        /// Reads a service status such as "UPLOAD_COMPLETING" (the members' EnumMember values).
        /// </summary>
        public static bool TryParse(string value, out MultipartUploadStatus status)
        {
            foreach (MultipartUploadStatus candidate in Enum.GetValues(typeof(MultipartUploadStatus)))
            {
                var name = typeof(MultipartUploadStatus).GetField(candidate.ToString())?.GetCustomAttribute<EnumMemberAttribute>()?.Value;
                // A member without EnumMember has a null name, which only a null value matches.
                if (string.Equals(name, value, StringComparison.OrdinalIgnoreCase))
                {
                    status = candidate;
                    return true;
                }
            }

            // With no match, status is the enum's zero value, so callers must check the return.
            status = default;
            return false;
        }
    }
}
