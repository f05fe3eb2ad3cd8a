/*
 * Holds the signed-in customer's profile and region details and lets the same object serve as both
 * principal and identity. Profile fields come from CreateFromPandaProfileResponse, while Region,
 * ServiceRegion and CustomerBaseUri are filled later by ParseEndpoints. UnknownCustomer is a
 * placeholder with fixed marker values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;
using Serilog;


namespace Amazon.CloudDrive.Infrastructure
{
    public class CustomerInfo : ICustomerInfo, IPrincipal, IIdentity
    {
        public string Email { get; private set; }

        public string PostalCode { get; private set; }

        public string CustomerId { get; private set; }

        public string MobileNumber { get; private set; }

        public string Name { get; private set; }

        public string Region { get; private set; }

        public string ServiceRegion { get; private set; }

        /// <summary>
        /// Returns false and changes nothing for null; otherwise it sets both regions first, so
        /// they stay set even when building the URI throws.
        /// </summary>
        public bool ParseEndpoints([CanBeNull] GetEndpointsResponse endpoints)
        {
            if (endpoints != null)
            {
                Region = endpoints.countryAtSignup;
                ServiceRegion = endpoints.region;
                try
                {
                    // retailUrl is passed as the host of an https URI builder; a value it rejects
                    // is logged and the exception is rethrown to the caller.
                    var serviceUriBuilder = new UriBuilder(Uri.UriSchemeHttps, endpoints.retailUrl);
                    CustomerBaseUri = serviceUriBuilder.Uri;
                    return true;
                }
                catch (Exception ex)
                {
                    App.Logger.Error(ex, "error getting customer base uri from {0}", endpoints.retailUrl);
                    throw;
                }
            }
            return false;
        }

        public Uri CustomerBaseUri { get; private set; }

        [ExcludeFromCodeCoverage]
        IIdentity IPrincipal.Identity
        {
            get { return this; }
        }

        [ExcludeFromCodeCoverage]
        bool IPrincipal.IsInRole(string role)
        {
            if (role == null)
            {
                throw new ArgumentNullException(nameof(role));
            }
            // Every non-null role is granted; only null throws.
            return true;
        }

        [ExcludeFromCodeCoverage]
        string IIdentity.AuthenticationType
        {
            get { return "Panda"; }
        }

        [ExcludeFromCodeCoverage]
        bool IIdentity.IsAuthenticated
        {
            // Authentication depends only on a non-blank CustomerId, so UnknownCustomer also
            // reports itself as authenticated.
            get { return !string.IsNullOrWhiteSpace(CustomerId); }
        }

        [ExcludeFromCodeCoverage]
        public static CustomerInfo CreateFromPandaProfileResponse(PandaGetUserProfileResponse profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException(nameof(profile));
            }
            // Only the profile fields are set here; region fields and CustomerBaseUri stay null
            // until ParseEndpoints runs.
            return new CustomerInfo
            {
                CustomerId = profile.user_id,
                Email = profile.email,
                PostalCode = profile.postal_code,
                Name = profile.name,
                MobileNumber = profile.mobile_number
            };
        }

        /// <summary>
        /// Fixed marker values in each field, including both region fields, which are set on this
        /// placeholder only and not by the factory method.
        /// </summary>
        internal static readonly CustomerInfo UnknownCustomer = new CustomerInfo
        {
            Email = "UNKNOWN_CUSTOMER_EMAIL",
            PostalCode = "UNKNOWN_CUSTOMER_POSTALCODE",
            CustomerId = "UNKNOWN_CUSTOMER",
            Name = "UNKOWN_CUSTOMER_NAME",
            MobileNumber = "UNKNOWN_CUSTOMER_MOBILE_NUMBER",
            ServiceRegion = "UNKNOWN_CUSTOMER_SERVICE_REGION",
            Region = "UNKNOWN_CUSTOMER_REGION"
        };
    }
}
