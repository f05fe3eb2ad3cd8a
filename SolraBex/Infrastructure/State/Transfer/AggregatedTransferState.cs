namespace Amazon.CloudDrive.Infrastructure.State.Transfer {
    using System;

    /// <summary>
    /// Describes the end-to-end aggregated transfer state. Feasible states:
    /// InProgress
    /// InProgressWithFailures
    /// Completed
    /// CompletedWithFailures
    /// Failed
    /// <para>Example use cases: </para>
    /// transfer/cancel
    /// </summary>
    [Flags]
    public enum AggregatedTransferState {
        /// <summary>
        /// Unknown is 0, so HasFlag(Unknown) is always true. Test for it with equality.
        /// </summary>
        Unknown = 0x0,
        Preparing =  0x1,  // transient state from queued to inprogress
        /// <summary>
        /// The bit 0x2 has no name here. InProgress starts at 0x4.
        /// </summary>
        InProgress = 0x4,
        Completed = 0x8,
        Failed = 0x10,
        /// <summary>
        /// 0x4 + 0x10 = 0x14. Adding equals OR because these bits are disjoint. HasFlag(Failed) is
        /// true for both combined states.
        /// </summary>
        InProgressWithFailures = InProgress + Failed,
        CompletedWithFailures = Completed + Failed
    };
}
