/*
 * Does the same resolve-and-discard check as the plain warm-up step, limited to worker types: T is
 * fetched from the service locator, and an exception is thrown if it is not registered.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.StartupTasks {
    public class WorkerWarmupTask<T> : StartupTask where T : IWorker {
        #region Properties
        /// <summary>
        /// Reports the worker's type name, for example SyncWorker for
        /// WorkerWarmupTask&lt;SyncWorker&gt;.
        /// </summary>
        public override string Name => typeof(T).Name;
        #endregion

        #region Protected Methods
        protected override Task<bool> InternalShouldRun(StartupContext args) {
            return Task.FromResult(typeof(T).ShouldRunAtStartup());
        }

        protected override Task InternalRun(StartupContext args) {
            var type = typeof(T);
            var worker = Locator.Current.GetService(type);
            if(worker == null) {
                throw new NotImplementedException($"The type \"{type.Name}\" was not hooked up in AutoFac.");
            }

            return Task.FromResult(0);
        }
        #endregion
    }
}
