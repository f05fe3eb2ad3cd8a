using System;

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Key is used for merging conditional handlers into the EventServiceLocator.
    /// </summary>
    public enum ConditionalEventHandlerKey : long
    {
        /// <summary>
        /// Explicit long values keep the keys stable for merging. Each quota handler is paired with
        /// an ...End key numbered one higher.
        /// </summary>
        FirstTimeVideoUploadEventHandler = 1L,
        OversaturatedUploadQueueEventHandler = 2L,
        OverQuotaEventHandler = 3L,
        OverQuotaEventHandlerEnd = 4L,
        NearQuotaEventHandler = 5L,
        NearQuotaEventHandlerEnd = 6L
    }

    /// <summary>
    /// A handler that is active only while IsSatisfied returns true.
    /// </summary>
    public interface IConditionalEventHandler : IDisposable
    {
        bool IsSatisfied();
    }
}
