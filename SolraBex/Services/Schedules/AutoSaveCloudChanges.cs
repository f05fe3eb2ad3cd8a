/*
 * Returns the backup records of one schedule whose cloud nodes no longer match what was stored
 * when they were backed up. The single method attaches the cloud drive and manual upload databases
 * to one connection. It then runs a two-part union query: records at or below a changed folder,
 * plus changed files. Both databases are held from construction and are only read here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Schedules
{
    /// <summary>
    /// Finds backup records whose cloud nodes have changed.
    /// </summary>
    [ExcludeFromCodeCoverage]  // works on database(s)
    public class AutoSaveCloudChanges : IAutoSaveCloudChanges
    {
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IManualUploadDatabase _manualUploadDatabase;

        /// <summary>
        /// Both databases are required; if either is null, ArgumentNullException is thrown before
        /// any field is set.
        /// </summary>
        public AutoSaveCloudChanges([NotNull] ICloudDriveDatabase cloudDriveDatabase, [NotNull] IManualUploadDatabase manualUploadDatabase)
        {
            if (cloudDriveDatabase == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveDatabase), $@"[NullGuard] {nameof(cloudDriveDatabase)} is null.");
            }

            if (manualUploadDatabase == null)
            {
                throw new ArgumentNullException(nameof(manualUploadDatabase), $@"[NullGuard] {nameof(manualUploadDatabase)} is null.");
            }

            _cloudDriveDatabase = cloudDriveDatabase;
            _manualUploadDatabase = manualUploadDatabase;
        }

        /// <inheritdoc/>
        public List<AutoSaveRecord> GetCloudChanges(string scheduleId)
        {
            // scheduleId is bound to both placeholders of the query, so a null one is rejected
            // before any database work.
            if (scheduleId == null)
            {
                throw new ArgumentNullException(nameof(scheduleId), $@"[NullGuard] {nameof(scheduleId)} is null.");
            }

            // Names passed to Attach for the cloud drive and manual upload databases respectively.
            var attachAs = "clouddb";
            var manUploadAttachAs = "uploadsdb";

            // The casts require both injected databases to derive from BaseDatabase; other
            // implementations throw InvalidCastException here. A folder counts as changed only if
            // its stored version differs from its node's and its name, status or parents differ
            // too; files are tested the same way, with cloud name and content version in place of
            // local name. The outer folder select matches descendants by path alone, without a
            // schedule filter. The two ? placeholders both take scheduleId, the first for folders
            // and the second for files. The union drops rows matched by both halves, so a changed
            // file inside a moved folder appears once.
            var result = BaseDatabase.Attach((BaseDatabase)_cloudDriveDatabase, (BaseDatabase)_manualUploadDatabase, attachAs, manUploadAttachAs, conn =>
            {
                // The first half of the union returns every backup record at or below a folder
                // whose node changed name, status or parents. Both paths get a trailing separator
                // and the folder's is matched as a prefix, so a rename or move reaches all its
                // descendants but no sibling whose name begins with the same characters.
                return conn.Query<AutoSaveRecord>($@"
                          select backup_original_folders.* from backup backup_original_folders,
                                     (select rtrim(backup_modified_folders.schedule_path || '{PathEx.DirectorySeparatorString}' || backup_modified_folders.relative_path, '{PathEx.DirectorySeparatorString}') as modified_parent_path from backup backup_modified_folders 
                                     join nodes on backup_modified_folders.node_id = nodes.id
                                        where backup_modified_folders.version != nodes.version and backup_modified_folders.target_type={(int) TargetType.Folder}
                                        and backup_modified_folders.schedule_id = ?
                                        and (backup_modified_folders.local_name != nodes.name or nodes.status != 'AVAILABLE' or nodes.parents != backup_modified_folders.node_parents)
                                     )
                                     where rtrim(backup_original_folders.schedule_path || '{PathEx.DirectorySeparatorString}' || backup_original_folders.relative_path, '{PathEx.DirectorySeparatorString}') || '{PathEx.DirectorySeparatorString}' like modified_parent_path || '{PathEx.DirectorySeparatorString}' || '%'
                          union
                          select backup_modified_files.* from backup backup_modified_files 
                          join nodes on backup_modified_files.node_id = nodes.id
                              where backup_modified_files.version != nodes.version and backup_modified_files.target_type={(int) TargetType.File}
                                  and backup_modified_files.schedule_id = ?
                                  and (backup_modified_files.cloud_name != nodes.name or backup_modified_files.content_version != nodes.content_version or nodes.status != 'AVAILABLE' or nodes.parents != backup_modified_files.node_parents);", scheduleId, scheduleId);
            }, operation: nameof(GetCloudChanges));

            // A null from Attach becomes InvalidOperationException, so callers get a list,
            // possibly empty, but never null.
            return result ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Collections.Generic.List`1<Amazon.CloudDrive.Database.ManualUpload.AutoSaveRecord> Amazon.CloudDrive.Services.Schedules.AutoSaveCloudChanges::GetCloudChanges(System.String)' is null.");
        }
    }
}
