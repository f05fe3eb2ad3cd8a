/*
 * Three nullable processor readings, with handle and thread counts held as float.
 */
namespace Amazon.CloudDrive.Services.Diagnostics
{
    public interface IProcessor
    {
        float? TimePercentage { get; }

        float? HandleCount { get; }

        float? ThreadCount { get; }
    }
}
