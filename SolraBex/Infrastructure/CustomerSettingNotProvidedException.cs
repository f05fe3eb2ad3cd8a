using System;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// A customer setting that has no value yet (e.g. the sync path before sync was set up).
    /// </summary>
    public class CustomerSettingNotProvidedException : Exception
    {
        public CustomerSettingNotProvidedException(string settingName)
            : base($"Customer setting '{settingName}' is not provided.")
        {
            SettingName = settingName;
        }

        public string SettingName { get; }
    }
}
