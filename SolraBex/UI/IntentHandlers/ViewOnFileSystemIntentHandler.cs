/*
 * Reveals a path in the platform file browser for a view-on-file-system intent. A missing or empty
 * path is ignored. A path that no longer exists produces a warning dialog in the drive window
 * instead. Only a successful reveal records the view-content metric.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Resources;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ViewOnFileSystemIntentHandler : IntentEventHandler<ViewOnFileSystemIntent>
    {
        private readonly IFileSystem _fileSystem;
        private readonly IDriveWindowService _driveWindowService;

        public ViewOnFileSystemIntentHandler([AllowNull]IFileSystem fileSystem, [AllowNull]IDriveWindowService driveWindowService)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
        }

        protected override void Execute([AllowNull]ViewOnFileSystemIntent value)
        {
            // The null-conditional covers a null intent as well as a null path.
            if (string.IsNullOrEmpty(value?.Path))
            {
                return;    
            }

            if (!_fileSystem.Exists(value.Path))
            {
                // The modal task is not awaited, so Execute returns while the warning may still be
                // on screen.
                _driveWindowService.ShowModalDialog( 
                    ds => ds.ShowWarning(
                        Strings.clouddrive_desktop_statuswindow_viewdownload_missingtitle,
                        Strings.clouddrive_desktop_statuswindow_viewdownload_missingdescription));
                return;
            }
            
            _fileSystem.ViewInFileBrowser(value.Path);
            // Recorded after ViewInFileBrowser returns, so a reveal that throws is not counted.
            App.AddBusinessMetric(BusinessMetrics.ViewContent, 1L, "OpenFileBrowser");
        }
    }
}
