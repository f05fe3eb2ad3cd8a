/*
 * Three nullable memory readings in bytes; callers must handle null values.
 */
namespace Amazon.CloudDrive.Services.Diagnostics
{
    public interface IMemory
    {
        float? PrivateBytes { get; }

        float? VirtualBytes { get; }

        float? WorkingSetBytes { get; }
    }
}
