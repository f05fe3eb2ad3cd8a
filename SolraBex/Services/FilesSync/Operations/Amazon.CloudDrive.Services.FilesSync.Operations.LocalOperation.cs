/*
 * Base class for operations that start from local files. It reacts to database conflicts by asking
 * the cloud scanner to rescan the cloud nodes involved. It also provides FileMatchesCloud, which
 * compares a local file with the current cloud node by existence, size and MD5.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public abstract class LocalOperation : Operation
    {
        protected ICloudDriveScannerService CloudScanner { get; }

        protected LocalOperation(
            IFilesSyncDatabase filesSyncDatabase,
            Serilog.ILogger logger,
            ICloudDriveScannerService cloudScanner)
            : base (filesSyncDatabase, logger)
        {
            this.CloudScanner = cloudScanner;
        }

        public override void RescanConflicts()
        {
            // Copies the conflicts into a list before scanning; null entries and nodes without an
            // id are skipped.
            List<Operation> conflicts = Conflicts.ToList();

            foreach (var conflict in conflicts)
            {
                if (conflict == null)
                {
                    continue;
                }

                if (conflict.CloudNode?.NodeId != null)
                {
                    this.CloudScanner.ScanNode(conflict.CloudNode.NodeId);
                }
            }
        }

        public override void RescanOnUniqueConstraintViolation()
        {
            if (this.CloudNode != null)
            {
                this.CloudScanner.ScanNode(this.CloudNode.NodeId);
            }
        }

        protected bool FileMatchesCloud(FileInfo fileInfo, CancellationToken cancellationToken)
        {
            // Without content properties the expected size is 0 and the MD5 is null, so the
            // comparison always fails.
            long size = CloudNode.ContentProperties?.Size ?? 0;
            string md5 = CloudNode.ContentProperties?.MD5;

            if (!fileInfo.Exists ||
                string.IsNullOrWhiteSpace(md5) ||
                fileInfo.Length != size)
            {
                return false;
            }

            // Sharing with ReadWrite and Delete lets hashing go ahead while another process holds
            // the file open.
            using (FileStream fs = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                HashExtensions.Md5AndCrcValue md5AndCrcvalue = fs.ToMd5AndCrc(cancellationToken);

                string fileMd5 = md5AndCrcvalue.Md5String;

                // The comparison ignores case, so hex digests that differ only in letter case
                // still match.
                if (!StringComparer.OrdinalIgnoreCase.Equals(fileMd5, md5))
                {
                    return false;
                }

                // On a match, FileRecord must not be null; it receives the locally computed size,
                // MD5 and CRC.
                FileRecord.Size = fileInfo.Length;
                FileRecord.Md5 = fileMd5;
                FileRecord.Crc = md5AndCrcvalue.Crc32String;

                return true;
            }
        }
    }
}
