/*
 * Opens the current sync folder in the system shell and records a metric. The folder comes from a
 * Mutable holder that may be empty.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Autofac;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.Commands
{
    public class OpenSyncFolderCommand : CommandBase
    {
        private readonly Mutable<IAppSyncFolder> _appSyncFolder;

        public OpenSyncFolderCommand(Mutable<IAppSyncFolder> appSyncFolder)
        {
            _appSyncFolder = appSyncFolder;
        }

        public override void Execute([CanBeNull] object parameter)
        {
            var folder = _appSyncFolder.TryInvoke();

            // An empty holder is treated as an unexpected state: it is asserted, and the command
            // returns without opening anything.
            if (folder == null)
            {
                System.Assume.ShouldNotHappen("When this is called the customer object should be populated.");
                return;
            }

            try
            {
                var path = folder.Path.NormalizePathWithTrailingSlash();
                App.AddBusinessMetric(BusinessMetrics.SyncMenuClick, 1, "OpenSyncFolder");
                // UseShellExecute lets the shell open the folder path rather than treating it as
                // an executable to run.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (CustomerSettingNotProvidedException)
            {
            }
            catch (Win32Exception exception)
            {
                // A failed shell launch is logged, while a CustomerSettingNotProvidedException
                // from the try block is swallowed without logging.
                App.Logger.Error(exception, "Failed to launch sync folder.");
            }
        }
    }
}
