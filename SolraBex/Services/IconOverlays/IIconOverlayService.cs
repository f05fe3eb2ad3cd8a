/*
 * Maps local paths to SyncStatus flags for icon overlays. It has an Initialize call plus a get and
 * a set for each path.
 */
using System.Runtime.CompilerServices;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Services.IconOverlays
{
    public interface IIconOverlayService
    {
        void Initialize();
        SyncStatus GetStatus(string path);
        void SetStatus(string path, SyncStatus status);
    }
}
