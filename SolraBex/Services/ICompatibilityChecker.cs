/*
 * Checks asynchronously whether this client can run and returns one IncompatibilityReason value:
 * None, OS or DotNet. Callers await the task and branch on that value.
 */
using System.Threading.Tasks;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Amazon.CloudDrive.Services.CloudDrive;
using Newtonsoft.Json;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services
{
    public interface ICompatibilityChecker
    {
        /// <summary>
        /// Checks whether the client is compatible or not
        /// </summary>
        /// <returns></returns>
        Task<IncompatibilityReason> CheckCompatibility();
    }
}
