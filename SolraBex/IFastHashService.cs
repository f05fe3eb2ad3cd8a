/*
 * Computes a string hash for a file path, cancellable through a CancellationToken.
 */
using System.Threading;

namespace Amazon.CloudDrive
{
    public interface IFastHashService
    {
        string Compute(string filePath, CancellationToken token);
    }
}
