/*
 * Derives per-upload behavior and metric names from an UploadRecord. Most of it rests on
 * IsAutoSave, which splits manual uploads from automatic backup by comparing ScheduleId with the
 * literal "ManualUpload". The metric-name helpers and the stream factory branch on that split.
 * Conflict and dedup choices also look at UploadType, the retry helpers at RetryReason, and the
 * size helpers at Size and ContentType. IsMultipartUpload and IsLegacyUpload both defer to
 * IsVideoAndSizeLargerThan5GB, so an oversized video never goes multipart and always takes the
 * legacy path. Every method throws ArgumentNullException on a null record and keeps no state.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    public static class UploadRecordExtensions
    {
        /// <summary>
        /// Any ScheduleId other than exactly "ManualUpload" counts as auto-save, including null or
        /// a value differing only in case.
        /// </summary>
        public static bool IsAutoSave( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            return ( record.ScheduleId != "ManualUpload" );
        }

        /// <summary>
        /// Manual uploads report under "UploadStatus" and all others under "BackupStatus". The
        /// error, fatal and transfer name helpers below use the same split, so a record's metrics
        /// all land in one family.
        /// </summary>
        public static string GetTransferStatusHealthMetricName( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            if( !record.IsAutoSave() )
            {
                return "UploadStatus"
                    ?? throw new InvalidOperationException(
                        "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetTransferStatusHealthMetricName(Amazon.CloudDrive.Database.ManualUpload.UploadRecord)' is null." );
            }

            return "BackupStatus"
                ?? throw new InvalidOperationException(
                    "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetTransferStatusHealthMetricName(Amazon.CloudDrive.Database.ManualUpload.UploadRecord)' is null." );
        }

        public static string GetTransferErrorHealthMetricName( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            if( !record.IsAutoSave() )
            {
                return "UploadError"
                    ?? throw new InvalidOperationException(
                        "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetTransferErrorHealthMetricName(Amazon.CloudDrive.Database.ManualUpload.UploadRecord)' is null." );
            }

            return "BackupError"
                ?? throw new InvalidOperationException(
                    "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetTransferErrorHealthMetricName(Amazon.CloudDrive.Database.ManualUpload.UploadRecord)' is null." );
        }

        /// <summary>
        /// Unlike its neighbors, this returns an enum value rather than a string name.
        /// </summary>
        public static HealthMetrics.Fatal GetTransferFatalHealthMetricName( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            if( !record.IsAutoSave() )
            {
                return HealthMetrics.Fatal.ManualUploadMaxRetriesExceeded;
            }

            return HealthMetrics.Fatal.BackupUploadMaxRetriesExceeded;
        }

        public static string GetTransferHealthMetricName( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            if( !record.IsAutoSave() )
            {
                return "Uploads";
            }

            return "BackupUploads"
                ?? throw new InvalidOperationException(
                    "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetTransferHealthMetricName(Amazon.CloudDrive.Database.ManualUpload.UploadRecord)' is null." );
        }

        /// <summary>
        /// Wraps the upload stream in a metrics-reporting HashStream picked by record kind and
        /// passes along the record's Path. Here the backup case is tested first, the reverse of the
        /// helpers above. A null stream throws before any wrapping.
        /// </summary>
        public static HashStream GetMonitorMetricStream( this UploadRecord record, System.IO.Stream stream )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            if( stream == null )
            {
                throw new ArgumentNullException( "stream", "[NullGuard] stream is null." );
            }

            if( record.IsAutoSave() )
            {
                return new MonitorBackupMetricsStream( stream, record.Path )
                    ?? throw new InvalidOperationException( "[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.HashStream Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetMonitorMetricStream(Amazon.CloudDrive.Database.ManualUpload.UploadRecord,System.IO.Stream)' is null." );
            }

            return new MonitorUploadMetricsStream( stream, record.Path )
                ?? throw new InvalidOperationException( "[NullGuard] Return value of method 'Amazon.CloudDrive.Helpers.HashStream Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetMonitorMetricStream(Amazon.CloudDrive.Database.ManualUpload.UploadRecord,System.IO.Stream)' is null." );
        }

        /// <summary>
        /// Backup always gets None. For a manual upload, only PhotosImport gets RenameExisting, and
        /// every other UploadType, including Deduped, gets None.
        /// </summary>
        public static CloudDriveConflictResolution GetConflictResolution( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            if( record.IsAutoSave() )
            {
                return CloudDriveConflictResolution.None; // Backup doesn't upload edits, so we can match md5
            }

            // Imports are currently live photos that do need renaming if an existing Cloud node with same md5 but different name is found
            return ( record.UploadType == UploadType.PhotosImport ? CloudDriveConflictResolution.RenameExisting : CloudDriveConflictResolution.None );
        }

        /// <summary>
        /// Returns Deduplication for every UploadType except PhotosImport and Deduped, which get
        /// null. It never calls IsAutoSave, so a manual upload of another type also gets
        /// Deduplication.
        /// </summary>
        public static Services.CloudDrive.SuppressFileUpload? GetSuppressFileUpload( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            // Backup can end up here, but Imports and Dedupes (reupload of base of an edit) are unpredictable due to the edit vs reupload
            var type = ( ( record.UploadType != UploadType.PhotosImport ) && ( record.UploadType != UploadType.Deduped ) )
                ? Services.CloudDrive.SuppressFileUpload.Deduplication
                : ( Services.CloudDrive.SuppressFileUpload? )null;
            return type;
        }

        /// <summary>
        /// True for exactly two retry reasons, RequestTimeOut and PendingNodeCompleting; any other
        /// reason gives false.
        /// </summary>
        public static bool ShouldForceNodeIdLookupUsingLocalId( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            return ( record.RetryReason == RetryReason.RequestTimeOut ) || ( record.RetryReason == RetryReason.PendingNodeCompleting );
        }

        /// <summary>
        /// Only a Reupdate retry suppresses the MD5 check; every other retry reason keeps it.
        /// </summary>
        public static bool ShouldSuppressMd5Check( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            return ( record.RetryReason == RetryReason.Reupdate );
        }

        /// <summary>
        /// Both conditions must hold, so an image of any size returns false. The comparison is
        /// strict: a video of exactly 5368709120 bytes returns false, and one of 5368709121 bytes
        /// returns true.
        /// </summary>
        public static bool IsVideoAndSizeLargerThan5GB( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            return ( record.ContentType == ContentType.Video ) && ( record.Size > 5368709120L );
        }

        /// <summary>
        /// Size must exceed minSize strictly, so with minSize 100, Size 100 gives false and 101
        /// gives true. A video over the limit always gives false, whatever minSize is.
        /// </summary>
        public static bool IsMultipartUpload( this UploadRecord record, long minSize )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            return !record.IsVideoAndSizeLargerThan5GB() && ( record.Size > minSize );
        }

        /// <summary>
        /// tryResume alone selects the legacy route; without it, only an oversized video does. An
        /// oversized video with tryResume false is therefore legacy and never multipart.
        /// </summary>
        public static bool IsLegacyUpload( this UploadRecord record, bool tryResume )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            return tryResume || record.IsVideoAndSizeLargerThan5GB();
        }

        /// <summary>
        /// Only Image and Video have their own names; every other ContentType value maps to
        /// "Other".
        /// </summary>
        public static string GetContentType( this UploadRecord record )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            switch( record.ContentType )
            {
            case ContentType.Image:
                return "Image"
                    ?? throw new InvalidOperationException(
                        "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetContentType(Amazon.CloudDrive.Database.ManualUpload.UploadRecord)' is null." );
            case ContentType.Video:
                return "Video"
                    ?? throw new InvalidOperationException(
                        "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetContentType(Amazon.CloudDrive.Database.ManualUpload.UploadRecord)' is null." );
            default:
                return "Other"
                    ?? throw new InvalidOperationException(
                        "[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Database.ManualUpload.UploadRecordExtensions::GetContentType(Amazon.CloudDrive.Database.ManualUpload.UploadRecord)' is null." );
            }
        }

        /// <summary>
        /// Both bounds are inclusive. With lower 1000 and upper 5000, Size 1000 is Small, 1001
        /// through 5000 is Medium, and 5001 is Large. If upper is below lower, no size is Medium,
        /// since any size above lower is also above upper. The result comes back boxed as Enum.
        /// </summary>
        public static Enum GetPivotNameByFileSize( this UploadRecord record, long lower, long upper )
        {
            if( record == null )
            {
                throw new ArgumentNullException( "record", "[NullGuard] record is null." );
            }

            Pivots.FileSize value;

            if( record.Size <= lower )
            {
                value = Pivots.FileSize.Small;
            }
            else if( record.Size <= upper )
            {
                value = Pivots.FileSize.Medium;
            }
            else
            {
                value = Pivots.FileSize.Large;
            }

            return value;
        }
    }
}
