namespace Amazon.CloudDrive.Commands
{
    /// <summary>
    /// Why a window's exit command ran.
    /// </summary>
    public enum ReasonCode
    {
        UserClosing
    }
}
