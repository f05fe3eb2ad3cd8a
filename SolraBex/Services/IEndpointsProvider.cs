using Amazon.CloudDrive.Services.CloudDrive.Model;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Source of the service endpoints, wrapped in the HTTP response type so callers can still
    /// inspect the status.
    /// </summary>
    public interface IEndpointsProvider
    {
        /// <summary>
        /// This function returns a cached version of endpoints
        /// </summary>
        /// <returns></returns>
        Task<AmazonHttpResponse<GetEndpointsResponse>> GetCachedEndpoints();
    }
}
