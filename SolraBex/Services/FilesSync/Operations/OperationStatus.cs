using System;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    /// <summary>
    /// Flags for how an operation ended, grouped by bit. Every DidNotRun reason includes 1 &lt;&lt;
    /// 10; for example, ContextCanceled = 1024 | 2048 = 3072. CompletedWithProblems includes the
    /// Failed bit, not Completed.
    /// </summary>
    [Flags]
    public enum OperationStatus
    {
        Completed = 1 << 0,
        Suspended = 1 << 1,

        DidNotRun = 1 << 10,
        ContextCanceled = DidNotRun | 1 << 11,

        CouldNotRun = DidNotRun | 1 << 12,
        CouldNotSetRunning = DidNotRun | 1 << 13,
        CouldNotGetSlot = DidNotRun | 1 << 14,

        Failed = 1 << 20,
        FailedForUnknownReason = Failed | 1 << 21,

        CompletedWithProblems = Failed | 1 << 22
    }
}
