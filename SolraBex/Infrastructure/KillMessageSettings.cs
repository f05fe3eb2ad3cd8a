namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// The warning shown when the app or the service is switched off: message, details and an
    /// optional link opened after the warning.
    /// </summary>
    public class KillMessageSettings
    {
        public string Message { get; set; }

        public string Information { get; set; }

        public string Link { get; set; }
    }
}
