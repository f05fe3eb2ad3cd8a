/*
 * Watches cloud change notifications for nodes tagged for reupload and requeues matching local
 * manual-upload records. Subscribe attaches HandleMissingNodesChanged to the change stream once,
 * and each batch is filtered to nodes that carry properties and handed to a background task. For
 * each tagged node, HandleMissingNodes looks up upload records with the same file name. The first
 * record whose resolved ancestor is among the node's parents, and whose local file still exists,
 * is reset to a waiting Reupload and saved. Dispose and Unsubscribe end the subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.ManualUpload;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.StartupTasks
{
    public class ReuploadNodeHandler : IDisposable
    {
        private readonly ICloudDriveChangesService _changeService;
        private readonly IManualUploadDatabase _uploadDatabase;
        private readonly IBackupStorageService _manualStorageService;

        /// <summary>
        /// Null while not subscribed; Subscribe and Unsubscribe use it to keep at most one live
        /// subscription.
        /// </summary>
        private IDisposable _missingNodesSubscription;

        public ReuploadNodeHandler(
            ICloudDriveChangesService changeService,
            IManualUploadDatabase uploadDatabase,
            IBackupStorageService manualStorageService)
        {
            if(changeService == null) throw new ArgumentNullException(nameof (changeService));
            if(uploadDatabase == null) throw new ArgumentNullException(nameof (uploadDatabase));
            if(manualStorageService == null) throw new ArgumentNullException(nameof (manualStorageService));

            _changeService = changeService;
            _uploadDatabase = uploadDatabase;
            _manualStorageService = manualStorageService;
        }

        public void Subscribe()
        {
            // Calling Subscribe twice keeps the first subscription instead of adding a second
            // handler.
            if (_missingNodesSubscription == null)
            {
                _missingNodesSubscription = _changeService.NodesChanged.Subscribe(this.HandleMissingNodesChanged);
            }
        }

        public void Unsubscribe()
        {
            _missingNodesSubscription?.Dispose();
            // Clearing the field lets a later Subscribe attach again.
            _missingNodesSubscription = null;
        }

        private void HandleMissingNodesChanged(List<JObject> changedNodes)
        {
            // Find relevant change
            var potentialMissingNodes = changedNodes.Where(x => x["properties"] != null).ToList();

            if (potentialMissingNodes.Any())
            {
                // The handling runs off the notification thread and is not awaited, so this
                // handler returns as soon as the work is queued.
                Task.Run(async () =>
                {
                    await HandleMissingNodes(potentialMissingNodes);
                });
            }
        }

        private async Task HandleMissingNodes(List<JObject> potentialMissingNodes)
        {
            foreach (var node in potentialMissingNodes)
            {
                if (!IsReuploadNode(node)) continue;

                var nodeId = (string)node["id"];
                var nodeName = (string)node["name"];

                App.AddBusinessMetric(BusinessMetrics.ReuploadFileFound, 1, nodeId);

                // The lookup takes a partial path, so the exact comparison then drops records
                // whose file name only ends with the node name, such as myphoto.jpg for a node
                // named photo.jpg.
                var records = _uploadDatabase.GetUploadsByPartialPath("%" + nodeName)
                    .Where(rec => Path.GetFileName(rec.Path) == nodeName);

                foreach (var record in records)
                {
                    var manualUploadObject = new ManualUploadFileSystemObject(record);
                    var lastAncestor = await _manualStorageService.GetOrCreateLastAncestor(manualUploadObject).ConfigureAwait(false); // root or last found ancestor
                    var parent = lastAncestor;
                    var parentIds = node["parents"].ToObject<List<string>>();
                    // A record counts as the same file only when the id of its resolved ancestor
                    // appears among the node's parent ids.
                    if (parentIds?.Contains(parent.NodeId) == true)
                    {
                        App.AddBusinessMetric(BusinessMetrics.ReuploadFileMatch, 1, nodeId);
                        // This break and the one after saving both stop at the first matching
                        // record, so at most one record is requeued per node and the loop moves on
                        // to the next node.
                        if (!File.Exists(record.Path))
                        {
                            //there's no file on local machine, no point to retry, let's get out here
                            break;
                        }

                        App.AddBusinessMetric(BusinessMetrics.ReuploadFileQueued, 1, nodeId);
                        //this is very weird condition yet we are trying to address the issue without knowing root cause
                        //let's log it in blacklist to reupload in case it happens during manual backup
                        record.UploadType = UploadType.Reupload;
                        // Resetting the time, status, error and retry count makes the record look
                        // like a fresh waiting upload, with Added set to the current UTC time.
                        record.Added = DateTimeOffset.UtcNow;
                        record.Status = TransferStatus.Waiting;
                        record.ErrorCode = TransferError.None;
                        record.Retries = default(int);

                        var updated = _uploadDatabase.SaveUploadRecord(record);
                        // Checks that the save touched exactly one row.
                        Assume.AreEqual(updated, 1, "reupload missing node",
                            $"Failed to save {record} in the database");

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A node qualifies only when properties.CloudDriveDesktop is present, is not JSON null,
        /// and contains a reupload key; the key's value is never inspected, so even reupload: false
        /// qualifies.
        /// </summary>
        private static bool IsReuploadNode(JObject node)
        {
            var properties = node["properties"];

            var cdd = properties?["CloudDriveDesktop"];

            if (cdd == null || cdd.Type == JTokenType.Null)
            {
                return false;
            }

            var reupload = cdd["reupload"];

            return reupload != null;
        }

        public void Dispose()
        {
            this.Unsubscribe();
        }
    }
}
