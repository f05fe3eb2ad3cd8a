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

        /// <summary>
        /// Full description of the operating system and its version.
        /// </summary>
        string OS { get; }

        /// <summary>
        /// Platform name, as used in update and settings file names and metrics.
        /// </summary>
        string OSModel { get; }

        System.Version OSVersion { get; }

        System.Version DotNetVersion { get; }

        /// <summary>
        /// Name and version of the .NET runtime, for reports.
        /// </summary>
        string DotNet { get; }

        string OSUserName { get; }

        string MachineName { get; }
    }
}
