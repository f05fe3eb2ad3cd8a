/*
 * Maps one row of the upload_parts table: a single part of a multipart upload, with its part
 * number, node, upload id, byte offset, size, MD5 and transfer status.
 */
using System;
using SQLite;
using TargetType = Amazon.CloudDrive.Services.TargetType;

namespace Amazon.CloudDrive.Database.ManualUpload {
	[Table("upload_parts")]
	public class MultipartUploadRecord : IEquatable<MultipartUploadRecord> {
		[Column("id"), PrimaryKey, AutoIncrement] public long Id { get; set; }
		[Column("part_id"), Indexed(Name = "IX_multipart_part_id")] public int PartId { get; set; }

		[Column("node_id"), Indexed(Name = "IX_multipart_node_id")]
		public string NodeId { get; set; }

		[Column("upload_id"), Indexed(Name = "IX_multipart_upload_id")]
		public string UploadId { get; set; }

		[Column("size")] public long Size { get; set; }
		[Column("offset")] public long Offset { get; set; }
		[Column("md5")] public string Md5 { get; set; }
		[Column("status")] public TransferStatus Status { get; set; }
		[Column("created_date")] public DateTimeOffset CreatedDate { get; set; }
		[Column("modified_date")] public DateTimeOffset ModifiedDate { get; set; }

		/// <summary>
		/// Identity is the triple PartId, NodeId and UploadId. Size, offset, checksum, status and
		/// dates are ignored, so a part saved again with new progress still equals its earlier
		/// copy.
		/// </summary>
		public bool Equals(MultipartUploadRecord other) {
			if (other == null) throw new ArgumentNullException(nameof(other));
			if (other == null) return false;
			return PartId == other.PartId && NodeId == other.NodeId && UploadId == other.UploadId;
		}
	}
}
