using System;
using System.Collections.Generic;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// The operating system the app runs on, with the user's localization and regional domain.
    /// </summary>
    public class Environment : IEnvironment
    {
        public Environment([NotNull] ILocalization localization, [NotNull] IDomainProvider domainProvider)
        {
            Localization = localization ?? throw new ArgumentNullException(nameof(localization));
            DomainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
        }

        public int OsFileNameLimit => 255;

        public int OsFilePathLimit => 1024;

        public OSType OSType => OSType.Mac;

        /// <summary>
        /// The system has no reserved file names.
        /// </summary>
        public List<string> InvalidFileNames { get; } = new List<string>();

        public ILocalization Localization { get; }

        public IDomainProvider DomainProvider { get; }

        /// <summary>
        /// Full description of the system, e.g. "Unix 6.8.0.45".
        /// </summary>
        public string OS => System.Environment.OSVersion.VersionString;

        /// <summary>
        /// The platform name used in update and settings file names and metrics.
        /// </summary>
        public string OSModel => OSType.ToString();

        /// <summary>
        /// The macOS version, as Foundation tells it (not the kernel's, which OSVersion gives).
        /// </summary>
        public Version OSVersion
        {
            get
            {
                var version = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
                return new Version((int)version.Major, (int)version.Minor, (int)version.PatchVersion);
            }
        }

        public Version DotNetVersion => System.Environment.Version;

        public string DotNet => System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;

        public string OSUserName => System.Environment.UserName;

        public string MachineName => System.Environment.MachineName;
    }
}
