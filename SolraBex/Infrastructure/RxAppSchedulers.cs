using System;
using System.Reactive.Concurrency;
using ReactiveUI;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// The app's schedulers: ReactiveUI's task pool for background and timed work, the app's
    /// main-thread scheduler for UI work.
    /// </summary>
    public class RxAppSchedulers : ISchedulers
    {
        public IScheduler TaskpoolScheduler => RxApp.TaskpoolScheduler;

        public IScheduler MainThreadScheduler => Services.Scheduler.MainThreadScheduler;

        public IScheduler TimeBasedScheduler => RxApp.TaskpoolScheduler;

        public DateTimeOffset Now => TimeBasedScheduler.Now;
    }
}
