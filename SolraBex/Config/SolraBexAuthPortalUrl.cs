/*
 * Builds the sign-in portal URL for this app. After the base constructor runs, it adds two
 * region-based parameters to Params and replaces BaseUrl with the sign-in page format filled with
 * the current domain.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    internal class SolraBexAuthPortalUrl : AuthPortalUrl
    {
        public SolraBexAuthPortalUrl(ILocalization localization, IDomainProvider domainProvider,
            IClientIdProvider clientIdProvider, IAppSettings appSettings) : base(localization, domainProvider, clientIdProvider)
        {
            // CloudDriveRegion and AmazonRegion must not be null, because ToLower would throw.
            // "gb" is rewritten to "uk", so "GB" yields "amzn_photos_desktop_uk".
            var assocHandleRegion = localization.CloudDriveRegion.ToLower();
            // The two regions are lowered and rewritten separately, so the handle and page
            // parameters can name different regions.
            var pageRegion = localization.AmazonRegion.ToLower();
            if (assocHandleRegion == "gb")
                assocHandleRegion = "uk";
            if (pageRegion == "gb")
                pageRegion = "uk";
            Params.Add("openid.assoc_handle", $"amzn_photos_desktop_{assocHandleRegion}");
            Params.Add("pageId", $"amzn_photos_desktop_{pageRegion}");
            // The domain fills the {0} slot of SignInPageUrlFormat. A format with no placeholder
            // is returned unchanged.
            BaseUrl = string.Format(appSettings.SignInPageUrlFormat, domainProvider.GetDomain());
        }
    }
}
