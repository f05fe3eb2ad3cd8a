/*
 * Turns command-line arguments into a startup context that later startup steps read. Parse is the
 * only way to build one: it stores the raw arguments, registers an option set whose callbacks
 * write straight into the new instance, runs it over the arguments, and then derives
 * ShowPhotoOnboarding and applies the overrides for a testing start. Properties with public
 * setters can still change after parsing, for example ClearWorkersPredicate, which RunAgain sets.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure;
using JetBrains.Annotations;
using Mono.Options;
using Serilog;
using Serilog.Events;
using System.Linq;
using Amazon.CloudDrive.Workers;

namespace Amazon.CloudDrive.StartupTasks {
    public class StartupContext {
        #region Properties
        /// <summary>
        /// This is the default when no recognised --log value is given and the start is not a
        /// testing one.
        /// </summary>
        public LogEventLevel LogLevel { get; private set; } = LogEventLevel.Information;

        //Generic flags passed in for startup context from other processes.
        public AppStartupFlags StartupSource { get; set; }

        public CrashSetting CrashSetting { get; private set; }
        public string UploadPath { get; private set; }
        public bool TrustCharlesProxy { get; private set; }
        public bool ShowVersion { get; private set; }
        public bool WriteMetricsToDatabase { get; private set; }
        public bool Reopen { get; set; }
        public bool CustomerWasShownLoginWindow { get; set; }
        public bool SyncFolderExistsAndIsValid { get; set; }
        public bool CustomerWasShownOnboardingWindow { get; set; }
        public bool CustomerWasShownFeatureOnboardingScreen { get; set; }
        public bool ShowSyncStatusWindow { get; set; }
        public bool DidColdBootFolders { get; set; }

        /// <summary>
        /// Stays at its default unless --enable is passed; EnablingSync tests only the Sync flag,
        /// so a combined value that contains Sync also counts.
        /// </summary>
        public AppMode Enable { get; set; }
        public bool EnablingSync => Enable.HasFlag(AppMode.Sync);
        public bool ShowSyncFolder { get; set; }
        public bool ShowStatusWindow { get; set; }
        public bool ShowPhotoOnboarding { get; set; }
        public bool ShowFullOnboarding { get; set; }

        public Func<IWorker, bool> ClearWorkersPredicate { get; set; }
        public string[] Args { get; private set; }
        #endregion

        #region Private Constructor
        private StartupContext() {}
        #endregion

        #region Static Methods
        public static StartupContext Parse([NotNull] IEnumerable<string> args) {
            if( args == null ) throw new ArgumentNullException(nameof(args));

            // Materialized once so that the same array is both stored in Args and parsed, without
            // enumerating the source twice.
            var arr = args as string[] ?? args.ToArray();
            var o = new StartupContext {
                Args = arr
            };

            // Options without '=' are switches whose callback gets a non-null value when they are
            // present, so 'v != null' means the flag was passed. The paired crash options call the
            // same helpers with opposite results, and each helper clears its bit first, so the
            // later of a pair wins: '--crash-show --crash-hide' leaves ShowCrash cleared.
            var p = new OptionSet {
                {"version", "Returns the version of the app and then exits.", v => o.ShowVersion = v != null},
                {"metrics", "Writes app metrics to a SQLite database called app-metrics.db", m => o.WriteMetricsToDatabase = m != null},
                {"trust-charles", "Trust charles proxy certificates while validating the certificate chain.", t => o.TrustCharlesProxy = t != null},
                {"u=|upload=", "The path to the files you want to queue for upload.", u => o.UploadPath = u},
                {"l=|log=", "The level of logging that the application should use when running.", l => SetLogLevel(l, o)},
                {"crash-show", "Shows a crash dialog on crash.", c => SetCrashShowSettings(c != null, o)},
                {"crash-hide", "Hides the crash dialog on crash. (production behavior)", c => SetCrashShowSettings(c == null, o)},
                {"crash-exit", "Exit the app on crash.", l => SetCrashExitSettings(l != null, o)},
                {"crash-restart", "Restarts the app on crash. (production behavior)", l => SetCrashExitSettings(l == null, o)},
                {"sync-status-window", "Launches the sync status window if the application is already running.", l => o.ShowSyncStatusWindow = l != null},
                {"show-sync-folder", "Lauches the sync folder when the sync shortcut is clicked.", l => o.ShowSyncFolder = l != null},
                {"show-status-window", "Lauches the backup when the backup shortcut is clicked.", l => o.ShowStatusWindow = l != null}
            };

            // Loading startup source flags.
            foreach(var f in Enum.GetValues(typeof(AppStartupFlags))) {
                // Each startup flag gets two aliases, its lower-case name and its name as
                // declared. The callback strips the 'source-' prefix from the value it receives,
                // parses the rest case-insensitively, and leaves StartupSource unchanged if that
                // fails.
                p.Add($"source-{f.ToString().ToLowerInvariant()}|source-{f}", 
                      "The startup source for the application.",
                      s => {
                          var name = s.Remove(0, "source-".Length);
                          AppStartupFlags flag;
                          if( !Enum.TryParse(name, true, out flag) ) { return; }
                          o.StartupSource = flag;
                      });
            }

            // Backup & Sync options.
            p.Add("e=|enable=", "Activates the specified app feature (e.g. '--enable=sync', '--enable=backup').", e => {
                AppMode appMode;
                // Enum.TryParse also accepts comma-separated names, so '--enable=sync,backup' can
                // set both flags if AppMode defines them. An unknown name resets Enable to
                // AppMode.None rather than keeping a previous value.
                o.Enable = Enum.TryParse(e, true, out appMode) ? appMode : AppMode.None;
            });

            // Shares StartupSource with the source- options, so whichever of them is parsed last
            // decides the value.
            p.Add("signout", "Flagged when app gets restarted from a signout", _ => { o.StartupSource = AppStartupFlags.RestartFromSignout; });

            p.Parse(arr);

            // ShowFullOnboarding is never set during parsing and is still false here, so this is
            // effectively !EnablingSync: '--enable=sync' gives false, and no --enable gives true.
            o.ShowPhotoOnboarding = !o.EnablingSync && !o.ShowFullOnboarding;

            //Update LogSettings and do other uncommon things for testing events.
            if(o.StartupSource == AppStartupFlags.Testing) {
                // Applied after parsing so that a testing start overrides --metrics, --log and the
                // crash options; CrashSetting is replaced outright, which drops ShowCrash.
                o.WriteMetricsToDatabase = true;
                o.LogLevel = LogEventLevel.Debug;
                o.CrashSetting = CrashSetting.ExitApp;
            }

            return o;
        }

        private static void SetCrashExitSettings(bool exit, StartupContext o) {
            // Only the ExitApp bit is touched; ShowCrash keeps whatever an earlier crash-show or
            // crash-hide set.
            var setting = o.CrashSetting & ~CrashSetting.ExitApp; // Clear previous settings
            if(exit) {
                o.CrashSetting = setting | CrashSetting.ExitApp;
            } else {
                o.CrashSetting = setting;
            }
        }

        private static void SetCrashShowSettings(bool show, StartupContext o) {
            var setting = o.CrashSetting & ~CrashSetting.ShowCrash; // Clear previous settings
            if( show ) {
                o.CrashSetting = setting | CrashSetting.ShowCrash;
            } else {
                o.CrashSetting = setting;
            }
        }

        private static void SetLogLevel(string l, StartupContext o) {
            // Accepts full names or single letters in any case. Any other value leaves LogLevel as
            // it was, so '--log=trace' keeps Information unless an earlier --log changed it.
            switch( l.ToLowerInvariant() ) {
                case "verbose":
                case "v":
                    o.LogLevel = LogEventLevel.Verbose;
                    break;

                case "debug":
                case "d":
                    o.LogLevel = LogEventLevel.Debug;
                    break;

                case "info":
                case "i":
                    o.LogLevel = LogEventLevel.Information;
                    break;

                case "warn":
                case "w":
                    o.LogLevel = LogEventLevel.Warning;
                    break;

                case "error":
                case "e":
                    o.LogLevel = LogEventLevel.Error;
                    break;

                case "fatal":
                case "f":
                    o.LogLevel = LogEventLevel.Fatal;
                    break;
            }
        }
        #endregion
    }
}
