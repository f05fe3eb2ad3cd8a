/*
 * Bundles processor and memory readings behind two read-only properties.
 */
namespace Amazon.CloudDrive.Services.Diagnostics
{
    public interface IDiagnostics
    {
        IProcessor Processor { get; }

        IMemory Memory { get; }
    }
}
