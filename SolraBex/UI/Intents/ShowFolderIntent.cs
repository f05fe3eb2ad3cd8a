/*
 * Carries a folder path and a metric. The path constructor rejects null and defaults the metric to
 * SelectiveSyncLocal. The parameterless constructor leaves Path null and Metric at its default
 * value.
 */
using System;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.UI.Intents
{
    public class ShowFolderIntent : UserIntentEvent
    {
        public ShowFolderIntent()
        {
        }

        public ShowFolderIntent(string path, BusinessMetrics metric = BusinessMetrics.SelectiveSyncLocal)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            Path = path;
            Metric = metric;
        }

        public string Path { get; set; }
        public BusinessMetrics Metric { get; set; }
    }
}
