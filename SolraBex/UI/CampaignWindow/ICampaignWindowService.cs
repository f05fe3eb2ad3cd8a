/*
 * Campaign window service whose ShowAsync opens a url and returns a bool result.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public interface ICampaignWindowService : IWindowService
    {
        Task<bool> ShowAsync(string url);
    }
}
