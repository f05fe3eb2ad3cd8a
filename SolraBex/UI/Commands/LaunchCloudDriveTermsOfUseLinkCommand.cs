/*
 * Opens the terms of use page, choosing the link variant from sign-in state: TermsOfUse when a
 * customer is signed in, TermsOfUseFlag otherwise. The command parameter is ignored.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.UI.Commands
{
    public class LaunchCloudDriveTermsOfUseLinkCommand : CommandBase
    {
        private readonly ICloudDriveWebNavigator _cloudDriveWebNavigator;
        private readonly IAppStatus _appStatus;

        public LaunchCloudDriveTermsOfUseLinkCommand(
            ICloudDriveWebNavigator cloudDriveWebNavigator,
            IAppStatus appStatus)
        {
            _cloudDriveWebNavigator = cloudDriveWebNavigator;
            _appStatus = appStatus;
        }

        public override void Execute([JetBrains.Annotations.CanBeNull] object parameter)
        {
            _cloudDriveWebNavigator.NavigateTo(_appStatus.IsCustomerSignedIn ? CloudDriveLink.TermsOfUse : CloudDriveLink.TermsOfUseFlag);
        }
    }
}
