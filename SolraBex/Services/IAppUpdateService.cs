namespace Amazon.CloudDrive.Services {
    using System.Threading.Tasks;
    using Infrastructure;

    /// <summary>
    /// Service for the app update
    /// </summary>
    public interface IAppUpdateService {
        /// <summary>
        /// Determine if the customer is eligible for the app install
        /// </summary>
        bool IsCustomerEligibleForUpdate(IUpdateSettings settings);

        /// <summary>
        /// Update the App
        /// </summary>
        /// <returns>True if update the process was start sucessfully</returns>
        Task<bool> UpdateApp(IUpdateSettings settings, StubInstallerMode stubInstallerMode = StubInstallerMode.Quiet);

        /// <summary>
        /// Shows the update failed dialog.
        /// </summary>
        Task ShowUpdateFailedDialogAsync();
    }
}
