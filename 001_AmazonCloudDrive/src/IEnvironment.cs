using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive
{
    public interface IEnvironment : Amazon.Auth.Map.IEnvironment
    {
        /// <summary>
        /// Limits on file name and path length for the current operating system.
        /// </summary>
        int OsFileNameLimit { get; }

        int OsFilePathLimit { get; }

        OSType OSType { get; }

        /// <summary>
        /// Names the operating system does not allow for files.
        /// </summary>
        List<string> InvalidFileNames { get; }

        ILocalization Localization { get; }

        IDomainProvider DomainProvider { get; }
    }
}
