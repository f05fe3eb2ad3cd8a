/*
 * Worker that can reload customer settings and reports success as a bool.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workers
{
    public interface IRefreshableWorker : IWorker
    {
        Task<bool> RefreshCustomerSettings();
    }
}
