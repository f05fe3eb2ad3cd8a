/*
 * Extends IRecord with a retry count, a creation time and an optional next-retry time.
 */
using System;

namespace Amazon.CloudDrive.Database
{
  public interface ITransferRecord : IRecord
  {
    int Retries { get; }
    DateTimeOffset CreatedDate { get; }
    DateTimeOffset? NextRetry { get; }
  }
}
