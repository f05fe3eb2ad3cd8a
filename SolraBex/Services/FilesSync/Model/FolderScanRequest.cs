/*
 * A request to scan one local folder, handed to a folder scanner's RequestScan. The constructor
 * stamps Timestamp with the current local time and defaults ScanChildren to true; callers then set
 * a StartDelay and the boolean flags. Equality and hashing use only Path, so two requests for the
 * same path compare equal whatever their flags or times.
 */
using System;

namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public class FolderScanRequest : ISyncReconciliationRequest, IEquatable<FolderScanRequest>
    {
        private bool _scanSubFolders;

        public FolderScanRequest(string path)
        {
            Path = path;
            Timestamp = DateTimeOffset.Now;
            ScanChildren = true;
        }

        #region Properties

        public ScanType Type => ScanType.FolderScan;

        public DateTimeOffset Timestamp { get; }

        public TimeSpan StartDelay { get; set; }

        /// <summary>
        /// A derived value, e.g. a request stamped at time T with a 5 second StartDelay starts at T
        /// plus 5 seconds; with the default zero delay it is Timestamp itself.
        /// </summary>
        public DateTimeOffset StartTime => Timestamp + StartDelay;

        public string Path { get; }

        public bool ScanSubFolders
        {
            // Sub-folders count only while ScanChildren is also true: setting ScanSubFolders with
            // ScanChildren false stores the value but reads back false.
            get { return ScanChildren && _scanSubFolders; }
            set { _scanSubFolders = value; }
        }

        public bool ScanChildren { get; set; }

        public bool PublishDeletions { get; set; }

        public bool PublishPending { get; set; }

        public bool PublishIgnored { get; set; }

        public bool FindChanges { get; set; }

        public bool IgnoredFileHealthCheck { get; set; }

        public bool PublishNotSelectedSynced { get; set; }
        
        public bool PublishNotSelectedUnsynced { get; set; }

        #endregion

        #region Comparing

        public bool Equals(FolderScanRequest other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // An ordinal, case-sensitive path comparison; flags and Timestamp play no part.
            return string.Equals(Path, other.Path);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != GetType())
                return false;

            return Equals((FolderScanRequest) obj);
        }

        public override int GetHashCode()
        {
            return Path?.GetHashCode() ?? 0;
        }

        #endregion
    }
}
