/*
 * Exposes read-only application identity and storage locations: package name, version, device
 * identifiers, user agent name, commit and assembly versions, and paths for local data, the
 * database, logs, crash logs, reports and thumbnails. It extends Amazon.Auth.Map.IAppInfo, so it
 * can be passed wherever that contract is expected.
 */
namespace Amazon.CloudDrive
{
    public interface IAppInfo : Amazon.Auth.Map.IAppInfo
    {
        string PackageName { get; }
        string Version { get; }
        string DeviceTypeId { get; }
        string DeviceSerialId { get; }
        string HttpUserAgentName { get; }
        string CommitId { get; }
        string AssemblyVersion { get; }
        string LocalStoragePath { get; }
        string DatabaseStoragePath { get; }
        string LogsPath { get; }
        string CrashLogsPath { get; }
        string SpectatorName { get; }
        string PmetDomain { get; }
        string PmetSource { get; }
        string InternalAppName { get; }
        string BacktraceReportsPath { get; }
        string ThumbnailsPath { get; }
        string ThisDayThumbnailsPath { get; }
    }
}
