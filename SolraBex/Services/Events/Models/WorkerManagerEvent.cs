/*
 * WorkerManagerEvent is an empty base. CustomerPauseResumeEvent adds the CustomerClicked value
 * given at construction, which stays settable afterwards.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public class WorkerManagerEvent : ICloudDriveEvent
    {
    }

    public class CustomerPauseResumeEvent : WorkerManagerEvent
    {
        public CustomerPauseResumeEvent(CustomerClicked customerPauseResumeState)
        {
            CustomerPauseResumeState = customerPauseResumeState;
        }

        public CustomerClicked CustomerPauseResumeState { get; set; }
    }
}
