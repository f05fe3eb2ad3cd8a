/*
 * Proxy modes: none, automatic detection, or manually entered settings.
 */
namespace Amazon.CloudDrive.Infrastructure {
    public enum ProxySettingsType {
        NoProxy,
        AutoDetect,
        Manual
    }
}
