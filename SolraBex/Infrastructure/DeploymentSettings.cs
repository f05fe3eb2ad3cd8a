/*
 * Turns a deployment and the app settings into update settings. The constructor rejects null
 * inputs, then builds the installer argument string once from the deployment's source and manifest
 * URLs. UpdateExists depends only on that string, while the other values are fixed or read from
 * the app settings on each access.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Class for wrapping deployment so it can be used interchangeably with Spectator.
    /// </summary>
    public sealed class DeploymentSettings : IUpdateSettings
    {
        private readonly IAppSettings _appSettings;
        private readonly string _arguments;

        public DeploymentSettings(Deployment deployment, IAppSettings appSettings)
        {
            if (deployment is null)
            {
                throw new ArgumentNullException(nameof(deployment));
            }

            if (appSettings is null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            _appSettings = appSettings;
            // The deployment is not stored, so later changes to it do not reach Arguments or
            // UpdateExists.
            _arguments = GetArguments(deployment);
        }

        public string StubInstallerUrl => $"{_appSettings.InstallerUrl}/mac/PhotosInstallerApp.zip";
        public string Arguments => _arguments;

        public int DialUpValue { get; } = 100;

        public int AutoUpdateAfterTimeInSeconds => _appSettings.DefaultAutoUpdateAfterTimeInSeconds;

        public bool UpdateExists => !string.IsNullOrWhiteSpace(_arguments);

        public bool NotifyUpdateForSync => false;

        public Pivots.Source Source => Pivots.Source.Deployment;

        [CanBeNull]
        private string GetArguments(Deployment deployment)
        {
            // Both URLs must be non-empty: a manifest URL with an empty source URL returns null,
            // so UpdateExists becomes false.
            if (!string.IsNullOrEmpty(deployment.SourceUrl) &&
                !string.IsNullOrEmpty(deployment.ManifestUrl))
            {
                return $"--sourceUrl={deployment.SourceUrl} --manifestUrl={deployment.ManifestUrl}";
            }

            return null;
        }
    }
}
