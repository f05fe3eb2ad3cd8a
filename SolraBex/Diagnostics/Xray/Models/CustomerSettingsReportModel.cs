/*
 * Shape used to read the customer settings JSON and write it back into the diagnostics report;
 * unknown keys in the file are skipped, and the listed ones use the names in their JsonProperty
 * attributes.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Events;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Diagnostics.Xray.models
{
    public class CustomerSettingsReportModel
    {
        /// <summary>
        /// Get-only, so deserialization leaves it alone and every serialized instance carries the
        /// same fixed snippet name.
        /// </summary>
        [JsonProperty("snippetName")]
        public string Name => "userSettings";

        [JsonProperty("appMode")]
        public AppMode AppMode { get; set; }

        [JsonProperty("excludeNewCloudFolders")]
        public bool ExcludeNewCloudFolders { get; set; }

        [JsonProperty("isGetChangesInStuckState")]
        public bool IsGetChangesInStuckState { get; set; }

        [JsonProperty("satisfiedConditonalEventHandlers")]
        public IDictionary<ConditionalEventHandlerKey, DateTimeOffset> SatisfiedConditonalEventHandlers { get; set; }

        [JsonProperty("lastShownOverQuotaNotificationTime")]
        public DateTimeOffset? LastShownOverQuotaNotificationTime { get; set; }
    }
}
