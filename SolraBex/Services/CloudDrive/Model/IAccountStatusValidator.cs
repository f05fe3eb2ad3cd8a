using Amazon.CloudDrive.Services.CloudDrive.Model;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// Checks account standing and signs out when needed.
    /// </summary>
    public interface IAccountStatusValidator
    {
        Task<AccountInfoStatus> ValidateAccountStatus();

        /// <summary>
        /// Pure decision over a status already fetched by ValidateAccountStatus.
        /// </summary>
        bool IsAccountValid(AccountInfoStatus status);

        /// <summary>
        /// Sign out of the object and restart the client.
        /// </summary>
        /// <returns></returns>
        Task SignOut(bool shouldRestart = false);
    }
}
