/*
 * Gets drive details for a path, checks a drive against an identifier for change, and reads drive
 * details from a configuration file found at a path.
 */
using Amazon.CloudDrive.Services.FileSystem;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services.CloudDrive;
using Newtonsoft.Json;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.Services.Enumeration;

namespace Amazon.CloudDrive.Services
{
    public interface IExternalDriveService
    {
        DriveDetails GetDetails(string path);

        /// <summary>
        /// Item1 of the returned Tuple holds the drive details and Item2 the changed flag.
        /// </summary>
        Tuple<DriveDetails, bool> HasExternalDriveChanged(string driveIdentifier, string path);

        DriveDetails GetConfigFileDriveDetails(string path);
    }
}
