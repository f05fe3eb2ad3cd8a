/*
 * Gives access to diagnostics readings through one read-only Diagnostics property.
 */
namespace Amazon.CloudDrive.Services.Diagnostics
{
    public interface IAppPerformanceService
    {
        IDiagnostics Diagnostics { get; }
    }
}
