namespace Amazon.CloudDrive.Services {
    using System.Threading.Tasks;

    /// <summary>
    /// Services for making calls to the unified account serevice that is being worked on internally.
    /// </summary>
    public interface IAccountService {
        /// <summary>
        /// uses the profile image node id to provide the string value 
        /// </summary>
        Task<string> GetProfileImage(string avatarNodeId);

        /// <summary>
        /// Updates the account info for the registered customer
        /// </summary>
        Task<bool> UpdateAccountInfo();
    }
}
