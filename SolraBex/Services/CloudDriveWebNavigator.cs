using System;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Opens the cloud drive web pages in the user's browser, built for the account's region.
    /// </summary>
    public class CloudDriveWebNavigator : ICloudDriveWebNavigator
    {
        private readonly IDomainProvider _domainProvider;
        private readonly IBrowserLauncher _browserLauncher;

        public CloudDriveWebNavigator(IDomainProvider domainProvider, IBrowserLauncher browserLauncher)
        {
            _domainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
            _browserLauncher = browserLauncher ?? throw new ArgumentNullException(nameof(browserLauncher));
        }

        // A link stored whole (an absolute URL such as the feedback form's, a system preference URI) opens as it is;
        // a path opens on the region's site.
        public void NavigateTo(CloudDriveLink urlType) =>
            _browserLauncher.LaunchUrl(urlType.UrlPath.Contains(':') ? urlType.UrlPath : _domainProvider.BuildLink(urlType));
    }
}
