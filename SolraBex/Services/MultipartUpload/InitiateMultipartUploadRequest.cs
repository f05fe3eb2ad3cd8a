/*
 * Builds the request for starting a multipart upload from a stored upload record, holding query
 * values, extra headers, the HTTP method and the target node ID. The constructor fills the file
 * name, size, parent node, node ID, method, conflict resolution, suppress flag and an MD5 header.
 * All other properties keep their default of null unless a caller sets them. Each query property
 * carries the key name it is tagged with.
 */
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.MultipartUpload
{
    [ExcludeFromCodeCoverage]
    public struct InitiateMultipartUploadRequest
    {
        /// <summary>
        /// Chaining to this() zero-initialises the struct first, so the auto-property setters below
        /// may run before every field has been assigned.
        /// </summary>
        public InitiateMultipartUploadRequest(UploadRecord uploadRecord, bool overwrite)
            : this()
        {
            if (uploadRecord == null) throw new System.ArgumentNullException("uploadRecord", "[NullGuard] uploadRecord is null.");

            // Only the last path segment is sent as the name; the folder is identified by
            // ParentNodeId instead.
            Name = PathEx.GetFileName(uploadRecord.Path);
            FileSize = uploadRecord.Size;
            ParentNodeId = uploadRecord.ParentId;
            Kind = "FILE";
            NodeId = uploadRecord.NodeId;
            // Overwriting an existing node uses PUT, while a new upload uses POST.
            Method = overwrite
                ? HttpMethod.Put
                : HttpMethod.Post;
            ConflictResolution = uploadRecord.GetConflictResolution().GetServiceValue();
            // When no suppress setting is stored, the null-conditional leaves Suppress null;
            // otherwise its text is sent upper-cased.
            Suppress = uploadRecord.GetSuppressFileUpload()?.ToString().ToUpper();
            // The MD5 computed before upload travels as a header, not as a query value.
            Headers = new NameValueCollection {{"x-amzn-file-md5", uploadRecord.PrecomputedMd5}};
        }

        [QueryParameter("name")]
        public string Name { get; set; }

        [QueryParameter("fileSize")]
        public long FileSize { get; set; }

        [QueryParameter("contentDate")]
        public string ContentDate { get; set; }

        [QueryParameter("fallbackContentDate")]
        public string FallbackContentDate { get; set; }

        [QueryParameter("conflictResolution")]
        public string ConflictResolution { get; set; }

        [QueryParameter("suppress")]
        public string Suppress { get; set; }

        [QueryParameter("kind")]
        public string Kind { get; set; }

        [QueryParameter("assetType")]
        public string AssetType { get; set; }

        [QueryParameter("addToFamilyArchive")]
        public string AddToFamilyArchive { get; set; }

        [QueryParameter("isFavorite")]
        public string IsFavorite { get; set; }

        [QueryParameter("isHidden")]
        public string IsHidden { get; set; }

        [QueryParameter("isRestricted")]
        public string IsRestricted { get; set; }

        [QueryParameter("accessRuleIds")]
        public string AccessRuleIds { get; set; }

        [QueryParameter("parentNodeId")]
        public string ParentNodeId { get; set; }

        [QueryParameter("contentSignatureType")]
        public string ContentSignatureType { get; set; }

        [QueryParameter("contentSignature")]
        public string ContentSignature { get; set; }

        public NameValueCollection Headers { get; set; }

        public HttpMethod Method { get; set; }

        public string NodeId { get; set; }
    }
}
