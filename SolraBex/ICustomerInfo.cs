/*
 * Describes the customer's identity, contact and region fields and a base Uri. ParseEndpoints
 * takes a GetEndpointsResponse and returns bool, and implementers also serve as IPrincipal and
 * IIdentity.
 */
using System;
using System.Security.Principal;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive
{
    public interface ICustomerInfo : IPrincipal, IIdentity
    {
        string Name { get; }
        string Email { get; }
        string PostalCode { get; }
        string CustomerId { get; }
        string MobileNumber { get; }
        string Region { get; }
        string ServiceRegion { get; }

        bool ParseEndpoints(GetEndpointsResponse endpoints);

        Uri CustomerBaseUri { get; }
    }
}
