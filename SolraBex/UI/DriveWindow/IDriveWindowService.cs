/*
 * Drive window service that is shown asynchronously with DriveWindowParams and also supplies cloud
 * nodes. It adds an open-state observable, toasts and feedback.
 */
using Amazon.CloudDrive.Services.ManualUpload;
using System;
using Amazon.CloudDrive.Services.Feedback;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public interface IDriveWindowService : IAsyncWindowService<DriveWindowParams>, ICloudNodeProvider
    {
        IObservable<bool> WindowOpened { get; }

        void ShowToast(string message, bool withPrefix = false);

        void ShowFeedback(FeedbackCampaign campaign);
    }
}
