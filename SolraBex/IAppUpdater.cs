/*
 * Runs an update with given settings and an argument string, returning Task<bool>.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive
{
    public interface IAppUpdater
    {
        Task<bool> Update(IUpdateSettings settings, string arguments);
    }
}
