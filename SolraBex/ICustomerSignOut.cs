/*
 * Signs out asynchronously; shouldRestart defaults to true when omitted.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive
{
    public interface ICustomerSignOut
    {
        Task SignOut(bool shouldRestart = true);
    }
}
