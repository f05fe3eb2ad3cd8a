/*
 * Supplies Rx schedulers for task pool, main thread and time-based work, plus Now.
 */
using System;
using System.Reactive.Concurrency;

namespace Amazon.CloudDrive
{
    public interface ISchedulers
    {
        IScheduler TaskpoolScheduler { get; }
        IScheduler MainThreadScheduler { get; }
        IScheduler TimeBasedScheduler { get; }
        DateTimeOffset Now { get; }
    }
}
