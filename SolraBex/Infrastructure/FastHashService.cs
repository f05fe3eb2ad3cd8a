using System;
using System.IO;
using System.Threading;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// CRC32 of a file's content as lower-case hex, the form kept in the sync records' Crc.
    /// </summary>
    public class FastHashService : IFastHashService
    {
        public string Compute(string filePath, CancellationToken token)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                return stream.ToHashString(HashExtensions.CRC32, token);
            }
        }
    }
}
