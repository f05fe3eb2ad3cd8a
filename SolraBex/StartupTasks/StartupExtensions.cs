/*
 * Decides whether a startup type should run. It weighs the current customer app mode, whether the
 * startup task manager has already run, and the type's first RunContext attribute.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.UI.StartupWindow;
using Autofac;
using NullGuard;
using Serilog;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.StartupTasks
{
    public static class StartupExtensions {
        /// <summary>
        /// Resolved from the Splat locator on first access, then invoked on each read to obtain the
        /// settings object.
        /// </summary>
        private static Mutable<ICustomerSettings> _customerSettings;
        private static ICustomerSettings CustomerSettings {
            get {
                if (_customerSettings == null) {
                    _customerSettings = Locator.Current.GetService<Mutable<ICustomerSettings>>();
                }
                return _customerSettings();
            }
        }

        /// <summary>
        /// Falls back to the default mode when no settings object exists or it carries no mode.
        /// </summary>
        public static AppMode AppMode => CustomerSettings?.AppMode ?? Amazon.CloudDrive.Infrastructure.CustomerSettings.DefaultAppMode;

        public static bool ShouldRunAtStartup(this Type targetType) {
            if (targetType == null) {
                throw new ArgumentNullException(nameof(targetType));
            }

            var isWorker = typeof(Workers.IWorker).IsAssignableFrom(targetType);
            var contextAttributes = targetType.GetCustomAttributes(typeof(RunContextAttribute), true).Cast<RunContextAttribute>().ToArray();
            var isFirstRun = !StartupTaskManager.HasRun;

            // Without an attribute, workers run on every pass and other types run only when the
            // manager has not run yet.
            if (contextAttributes.Length == 0) {
                return isWorker || isFirstRun;
            }

            var context = contextAttributes[0];
            // Modes combine as flags, and AppMode.All matches any current mode. Example: a task
            // declared for Sync runs when the current mode shares any bit with Sync.
            var shouldRunInMode = context.Mode == AppMode.All || (AppMode & context.Mode) > 0;
            // Workers ignore the declared frequency and are treated as Always.
            var frequency = isWorker ? RunFrequency.Always : context.Frequency;
            var shouldRunWithFrequency = !StartupTaskManager.HasRun || frequency == RunFrequency.Always;

            return shouldRunInMode && shouldRunWithFrequency;
        }
    }
}
