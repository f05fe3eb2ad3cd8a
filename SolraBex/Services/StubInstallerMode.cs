using Autofac;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.CloudDrive;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// How the stub installer presents itself. Quiet is the first member, which makes it the
    /// default.
    /// </summary>
    public enum StubInstallerMode
    {
        /// <summary>
        /// Silent installing the Stub, does only show installation errors in the event of failure. Default mode.
        /// </summary>
        Quiet,
        /// <summary>
        /// Displays status of installation in a tiny window, but installation can proceed unattended.
        /// </summary>
        Unattended
    }
}
