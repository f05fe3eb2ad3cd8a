/*
 * Turns the localization's cloud region code into a domain, a marketplace id and a region code,
 * then builds https links on that domain. All three public getters go through the same switch on
 * each call, so a change in the localization region shows up on the next call. Any region code the
 * switch does not list, including null, gets the United States values and the region code "US".
 */
using System;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Infrastructure
{
    public class DomainProvider : IDomainProvider, Amazon.Auth.Map.IDomainProvider
    {
        /// <summary>
        /// Marketplace ids, one per case in the region switch; the United States id is also the
        /// fallback for any unlisted region.
        /// </summary>
        public static class Constants
        {
            public const string AustraliaMarketplaceId = "A39IBJ37TRP1C6";
            public const string BrazilMarketplaceId = "A2Q3Y263D00KWC";
            public const string CanadaMarketplaceId = "A2EUQ1WTGCTBG2";
            public const string ChinaMarketplaceId = "AAHKV2X7AFYLW";
            public const string GermanyMarketplaceId = "A1PA6795UKMFR9";
            public const string SpainMarketplaceId = "A1RKKUPIHCS9HS";
            public const string FranceMarketplaceId = "A13V1IB3VIYZZH";
            public const string GreatBritainMarketplaceId = "A1F83G8C2ARO7P";
            public const string ItalyMarketplaceId = "APJ6JRA9NG5V4";
            public const string JapanMarketplaceId = "A1VC38T7YXB528";
            public const string UnitedStatesMarketplaceId = "ATVPDKIKX0DER";
        }
        private readonly ILocalization _localization;

        public DomainProvider(ILocalization localization)
        {
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        }

        public string GetDomain()
        {
            // Each getter throws InvalidOperationException if its field in the DomainInfo comes
            // back null.
            return GetDomainAndMarketplaceAndOfficialRegion().Domain ?? throw new InvalidOperationException(nameof(GetDomainAndMarketplaceAndOfficialRegion) + " returned null");
        }

        public string GetMarketplaceId()
        {
            return GetDomainAndMarketplaceAndOfficialRegion().MarketPlaceId ?? throw new InvalidOperationException(nameof(GetDomainAndMarketplaceAndOfficialRegion) + " returned null");
        }

        public string GetAmazonOfficalRegion()
        {
            return GetDomainAndMarketplaceAndOfficialRegion().AmazonOfficialRegion ?? throw new InvalidOperationException(nameof(GetDomainAndMarketplaceAndOfficialRegion) + " returned null");
        }

        private DomainInfo GetDomainAndMarketplaceAndOfficialRegion()
        {
            string domain;
            string marketplace;
            // Starts as the localization's region and is returned unchanged for every listed code.
            string officalRegion = _localization.CloudDriveRegion;
            switch (officalRegion)
            {
                case "AU":
                    domain = "amazon.com.au";
                    marketplace = Constants.AustraliaMarketplaceId;
                    break;
                case "BR":
                    domain = "amazon.com.br";
                    marketplace = Constants.BrazilMarketplaceId;
                    break;
                case "CA":
                    domain = "amazon.ca";
                    marketplace = Constants.CanadaMarketplaceId;
                    break;
                case "CN":
                    domain = "amazon.cn";
                    marketplace = Constants.ChinaMarketplaceId;
                    break;
                case "DE":
                    domain = "amazon.de";
                    marketplace = Constants.GermanyMarketplaceId;
                    break;
                case "ES":
                    domain = "amazon.es";
                    marketplace = Constants.SpainMarketplaceId;
                    break;
                case "FR":
                    domain = "amazon.fr";
                    marketplace = Constants.FranceMarketplaceId;
                    break;
                case "GB":
                    domain = "amazon.co.uk";
                    marketplace = Constants.GreatBritainMarketplaceId;
                    break;
                case "IT":
                    domain = "amazon.it";
                    marketplace = Constants.ItalyMarketplaceId;
                    break;
                case "JP":
                    domain = "amazon.co.jp";
                    marketplace = Constants.JapanMarketplaceId;
                    break;
                // A null or unlisted code such as "XX" lands here, and the region is rewritten to
                // "US" so that all three values agree.
                default:
                    domain = "amazon.com";
                    marketplace = Constants.UnitedStatesMarketplaceId;
                    officalRegion = "US";
                    break;
            }

            return new DomainInfo
            {
                AmazonOfficialRegion = officalRegion,
                MarketPlaceId = marketplace,
                Domain = domain,
            };
        }

        public string BuildLink(CloudDriveLink link)
        {
            if (link == null)
            {
                throw new ArgumentNullException(nameof(link));
            }
            var uriBuilder = new UriBuilder();
            uriBuilder.Scheme = Uri.UriSchemeHttps;
            // The host comes from GetDomain, so a link always points at the domain of the current
            // region.
            uriBuilder.Host = GetDomain();
            uriBuilder.Path = link.UrlPath;
            uriBuilder.Query = link.UrlQuery;

            // No port is set on the builder, so the text holds only the https scheme, the host,
            // the link's path and its query.
            return uriBuilder.ToString();
        }

        /// <summary>
        /// Domain is non-nullable because every switch branch sets it; the other two properties are
        /// nullable, and the public getters check them for null.
        /// </summary>
        private class DomainInfo
        {
            public string Domain { get; set; } = null!;

            public string? MarketPlaceId { get; set; }
            public string? AmazonOfficialRegion { get; set; }
        }
    }
}
