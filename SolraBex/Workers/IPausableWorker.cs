/*
 * Worker that can also be interrupted, paused and resumed. Interrupt takes an optional action, and
 * each call reports success as a bool.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workers
{
    public interface IPausableWorker : IWorker
    {
        Task<bool> Interrupt(Action intermediateAction = null);

        Task<bool> Pause();

        Task<bool> Resume();
    }
}
