/*
 * Exposes a single Aggregate step that takes no inputs and returns nothing.
 */
namespace Amazon.CloudDrive.Services.Diagnostics
{
    public interface IAggregator
    {
        void Aggregate();
    }
}
