/*
 * Scans the cloud drive and publishes changed nodes in batches through NodesChanged as List<Node>.
 * Callers can request a general scan, scan one node by id, or publish a node's immediate children.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Timers;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure.Stats;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Autofac;
using Timer = System.Timers.Timer;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Serilog;

#pragma warning disable 4014

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface ICloudDriveScannerService
    {
        IObservable<List<Node>> NodesChanged { get; }
        void ScanNode(string nodeId);
        /// <summary>
        /// A bare RequestScan() passes getChangesFirst false and checkForNewFolders true.
        /// </summary>
        void RequestScan(bool getChangesFirst = false, bool checkForNewFolders = true);
        void PublishImmediateChildren(string nodeId);
    }
}
