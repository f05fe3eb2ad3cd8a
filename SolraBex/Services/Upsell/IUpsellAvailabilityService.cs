/*
 * A single yes-or-no check on whether the upsell window should appear.
 */
namespace Amazon.CloudDrive.Services.Upsell
{
    public interface IUpsellAvailabilityService
    {
        bool ShouldDisplayUpsellWindow();
    }
}
