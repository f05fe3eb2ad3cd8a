/*
 * Holds the process-wide static state of a macOS app and runs its startup. Init takes a
 * StartupContext and calls the Bootstrap steps in a fixed order, building the Autofac container
 * that the lazily cached service properties and the metric and crash methods resolve from.
 * Business and health metrics go to the Serilog logger; health counters also go to a
 * MetricsService, and both kinds can be copied into a metrics database. Windowed health counters
 * are first summed over a time window through an Rx subject. Unhandled exceptions from tasks, the
 * AppDomain and ReactiveUI all go to WriteCrashLog, which reports and logs them, counts fatal
 * crashes and then restarts or exits, while launchctl registration and native crash file
 * conversion cover crashes outside managed code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.Metrics;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using Amazon.Diagnostics.Spectator.Shared;
using AppKit;
using Autofac;
using Autofac.Features.Metadata;
using Backtrace;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using Serilog;
using Serilog.Core;
using Serilog.Data;
using Serilog.Events;
using Serilog.Parsing;
using Splat;
using SQLite;
using static Amazon.CloudDrive.HealthMetrics;
using Amazon.Client.Metrics;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SuperSocket.ClientEngine;

namespace Amazon.CloudDrive {
    /// <summary>
    /// Every member is static, so the class acts as one global holder; the static fields below stay
    /// null until the matching Bootstrap step or lazy property fills them.
    /// </summary>
    public class App 
    {

        #region Fields ------------------------------------------------------

        /// <summary>
        /// Set only by BootstrapDependencyInjection; every lazy property and Resolve call below
        /// dereferences it, so none of them can run before that step.
        /// </summary>
        private static IContainer _container;

        /// <summary>
        /// Filled only through the Info property; BootstrapMetricsService reads this field
        /// directly, so Info must have been read first, which BootstrapDirectories does during
        /// Init.
        /// </summary>
        static IAppInfo _appInfo;
        private static IAppSettings _appSettings;
        private static IEnvironment _environment;
        private static IEventService _eventService;
        private static IPerformanceEventService _performanceEventService;
        static IMetricsDatabase _metricsDb;
        static IPathUtility _pathUtility;
        /// <summary>
        /// Created in BootstrapMetricsService and used without a null check by the string overload
        /// of AddHealthMetric, so recording health metrics needs that step to have run.
        /// </summary>
        static MetricsService _metricsService;
        /// <summary>
        /// May stay null; WriteCrashLog calls it through ?., so a crash before BootstrapBacktrace
        /// only skips the remote report.
        /// </summary>
        static AmazonBacktraceClient _amazonBacktraceClient;
        /// <summary>
        /// Cached by ResolveCustomerInfo once the container yields an instance.
        /// </summary>
        static ICustomerInfo _customerInfo;

        /// <summary>
        /// Created on the first windowed metric and not disposed anywhere in this class, so the
        /// grouping pipeline lives for the rest of the process.
        /// </summary>
        private static IDisposable _windowSubscription;

        /// <summary>
        /// Pushes each StartupContext given to BootstrapStartup to StartupContextChanged
        /// subscribers; a plain Subject does not replay, so a subscriber added later misses earlier
        /// contexts.
        /// </summary>
        static readonly Subject<StartupContext> _startupContextChanged = new Subject<StartupContext>();
        /// <summary>
        /// Carries (counter, value) pairs from QueueWindowedMetric into the grouping pipeline built
        /// there.
        /// </summary>
        static readonly Subject<ValueTuple<Enum, long>> WindowSubject = new Subject<ValueTuple<Enum, long>>();
        /// <summary>
        /// Lets OnCurrentDomainOnUnhandledException tell exceptions thrown inside the SuperSocket
        /// client library apart from app crashes.
        /// </summary>
        static readonly System.Reflection.Assembly SuperSocketAssembly = typeof(SuperSocket.ClientEngine.ConnectAsyncExtension).Assembly;

        #endregion

        #region Properties --------------------------------------------------

        /// <summary>
        /// The logger's minimum level is bound to this switch in BootstrapLogger, so later changes
        /// to MinimumLevel, as in BootstrapStartup, apply without rebuilding the logger;
        /// Information holds until then.
        /// </summary>
        public static LoggingLevelSwitch LoggingLevel { get; } = new LoggingLevelSwitch(LogEventLevel.Information);
        /// <summary>
        /// Read only by HandleRemoteCertificateValidationCallback and set from the startup context.
        /// </summary>
        private static bool TrustCharlesProxy { get; set; } = false;
        public static bool WriteMetricsToDatabase { get; private set; } = false;
        /// <summary>
        /// A flags value: WriteCrashLog tests ShowCrash and RestartOrExit tests ExitApp; a
        /// crashSetting argument passed to WriteCrashLog overrides it for that call.
        /// </summary>
        public static CrashSetting CrashSetting { get; private set; } = CrashSetting.RestartApp;
        /// <summary>
        /// Generated once per process; format N gives 32 hex digits with no hyphens.
        /// </summary>
        public static string SessionId { get; } = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Each of these properties resolves its service from _container on first read and caches
        /// it in the backing field, so all need BootstrapDependencyInjection to have run, and later
        /// reads return the same instance.
        /// </summary>
        private static IMetricsDatabase MetricsDb => _metricsDb ?? (_metricsDb = _container.Resolve<IMetricsDatabase>());
        public static IPathUtility PathUtility => _pathUtility ?? (_pathUtility = _container.Resolve<IPathUtility>());
        public static IEventService EventService => _eventService ?? (_eventService = _container.Resolve<IEventService>());
        public static IPerformanceEventService PerformanceEventService => _performanceEventService ?? (_performanceEventService = _container.Resolve<IPerformanceEventService>());
        public static IEnvironment Environment => _environment ?? (_environment = _container.Resolve<IEnvironment>());
        public static IAppInfo Info => _appInfo ?? (_appInfo = _container.Resolve<IAppInfo>());
        public static IAppSettings Settings => _appSettings ?? (_appSettings = _container.Resolve<IAppSettings>());
        /// <summary>
        /// Reads Log.Logger on every access, so it reflects the logger built in BootstrapLogger as
        /// soon as that step has run.
        /// </summary>
        public static Serilog.ILogger Logger => Log.Logger;
        public static string[] StartupArgs { get; private set; }
        public static bool ShuttingDown { get; set; } = false;
        /// <summary>
        /// Wraps the same container; RestartOrExit resolves the shutdown and restart services
        /// through it.
        /// </summary>
        public static AutofacDependencyResolver DependencyLocator { get; private set; }
        public static IObservable<StartupContext> StartupContextChanged => _startupContextChanged;

        #endregion

        #region App Lifecycle -----------------------------------------------

        /// <summary>
        /// GetCrashArtifact's serializer uses this resolver when Json.NET serializes an exception;
        /// it drops two properties and leaves every other property with the default contract.
        /// </summary>
        public class ExceptionContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // TargetSite is a reflection MethodBase, so skipping it keeps the reflection
                // object graph out of the JSON; the method still shows in the stack trace sections
                // of the artifact.
                if (property.DeclaringType == typeof (Exception) && property.PropertyName == "TargetSite")
                {
                    property.ShouldSerialize = instance => false;
                }

                // Only the InnerExceptions collection is skipped; the first inner exception is
                // still reachable through InnerException, which stays serialized.
                if (property.DeclaringType == typeof(AggregateException) && property.PropertyName == "InnerExceptions")
                {
                    property.ShouldSerialize = instance => false;
                }
                return property;
            }
            /// <summary>
            /// Offers one shared resolver; GetCrashArtifact builds its own new instance instead of
            /// using this one.
            /// </summary>
            public static ExceptionContractResolver Instance { get; } = new ExceptionContractResolver();
        }

        /// <summary>
        /// Maps workspace power notifications onto app lifecycle services, which are resolved
        /// through Splat's Locator each time an event fires rather than when the handler is
        /// registered.
        /// </summary>
        public static void RegisterActionsForPowerStateChanges()
        {
            // Before sleep, a SessionSuspend business metric is written and then
            // IAppShutdown.Sleep is called.
            NSWorkspace.Notifications.ObserveWillSleep((o, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.SessionSuspend);
                App.Logger.Information("computer going to sleep");
                var shutdown = Locator.Current.GetService<IAppShutdown>();
                shutdown.Sleep();
            });
            // On power off, the app quits through IAppShutdown.Quit without writing a business
            // metric.
            NSWorkspace.Notifications.ObserveWillPowerOff((o, e) =>
            {
                App.Logger.Information("computer going to power off");
                var shutdown = Locator.Current.GetService<IAppShutdown>();
                shutdown.Quit();
            });
            // On wake, SessionResume and a SessionStart tagged ResumeFromSleep are recorded, then
            // the app restarts with "--source-" plus the lower-cased AutoStart flag name, which
            // gives "--source-autostart".
            NSWorkspace.Notifications.ObserveDidWake((o, e) =>
            {
                App.AddBusinessMetric(BusinessMetrics.SessionResume);
                App.AddBusinessMetric(BusinessMetrics.SessionStart, eventTag: SessionStartSource.ResumeFromSleep.ToString());
                App.Logger.Information("computer awaking from sleep");
                var restart = Locator.Current.GetService<IAppRestart>();
                restart.Restart("--source-" + AppStartupFlags.AutoStart.ToString().ToLower());
            });
        }

        /// <summary>
        /// Installs a launchctl job from bundled templates so the app is relaunched after a crash.
        /// The old job is unloaded, then the script and plist templates are copied into
        /// Constants.ScriptsPath. The plist placeholders are filled with real paths, and the job is
        /// loaded again.
        /// </summary>
        public static void RegisterApplicationRecoveryAndRestart()
        {
            // The scripts directory is created even when the debugger check below returns early.
            if (!Directory.Exists(Constants.ScriptsPath))
            {
                Directory.CreateDirectory(Constants.ScriptsPath);
            }

            if (Debugger.IsAttached)
            {
                // we want to avoid debugging an infinitely launching app.
                return;
            }

            var bundlePath = NSBundle.MainBundle.BundlePath;
            var bundleId = NSBundle.MainBundle.BundleIdentifier;
            var restartScriptPlistPath = Path.Combine(Constants.ScriptsPath, "restart_app.plist");
            var restartScriptPlistTemplatePath = Path.Combine(NSBundle.MainBundle.ResourcePath, "restart_app.plist");

            var restartScriptPath = Path.Combine(Constants.ScriptsPath, "restart_app.scpt");
            var restartScriptTemplatePath = Path.Combine(NSBundle.MainBundle.ResourcePath, "restart_app.scpt");

            // unload if there is an existing one
            // and copy template into library directory so 
            // user can debug if needed
            var copy = NSTask.LaunchFromPath(@"/bin/sh", new string[] { "-c", "/bin/launchctl unload \"$1\" \n /bin/cp -af \"$2\" \"$3\" \n /bin/cp -af \"$4\" \"$1\"", "", restartScriptPlistPath, restartScriptTemplatePath, restartScriptPath, restartScriptPlistTemplatePath });
            // The shell gets the paths as positional arguments ($1 plist, $2 script template, $3
            // script, $4 plist template, with the first extra argument filling $0), so no path is
            // spliced into the command text. Unloading comes before the plist is overwritten, and
            // waiting ensures the copied plist exists before it is read below.
            copy.WaitUntilExit();

            // launchctl doesn't provide a way to set a working directory 
            // so we'll pass the script path, app path and app id in.
            // note we are using launchctl to auto restart the app in the event of a crash.
            var file = File.ReadAllText(restartScriptPlistPath);
            // Replace substitutes every occurrence; a template without a given placeholder is
            // written back unchanged.
            file = file.Replace("${SCRIPTPATH}", restartScriptPath);
            file = file.Replace("${APPPATH}", bundlePath);
            file = file.Replace("${APPID}", bundleId);
            // The file must be rewritten before the load step below, because launchctl reads the
            // plist when it loads it.
            File.WriteAllText(restartScriptPlistPath, file);

            // register 
            var bootstrap = NSTask.LaunchFromPath(@"/bin/sh", new string[] { "-c", @"/bin/launchctl load ""$1""", "", restartScriptPlistPath });
            bootstrap.WaitUntilExit();
        }

        /// <summary>
        /// Unloads the job that RegisterApplicationRecoveryAndRestart loaded, using the same plist
        /// path, so launchctl stops relaunching the app; the plist and script files stay on disk.
        /// </summary>
        public static void UnregisterApplicationRecoveryAndRestart() 
        {
            // we want to avoid debugging an infinitely launching app.
            if (Debugger.IsAttached)
            {
                return;
            }

            var restartScriptPlistPath = Path.Combine(Constants.ScriptsPath, "restart_app.plist");

            // unregister
            var bootstrap = NSTask.LaunchFromPath(@"/bin/sh", new string[] { "-c", @"/bin/launchctl unload ""$1""", "", restartScriptPlistPath });
            bootstrap.WaitUntilExit();
        }

        /// <summary>
        /// Converts native crash reports in Constants.NativeCrashLogsPath into the app's crash
        /// report format in Constants.CrashLogsPath and deletes each original after it is
        /// converted; does nothing when the source directory is missing.
        /// </summary>
        [SuppressMessage("ReSharper", "MemberCanBeMadeStatic.Local")]
        public static void PrepareNativeCrashLogsForUpload()
        {
            // The display name from the bundle's Info.plist forms the file name filter; only
            // .crash files that start with it or with the installer crash prefix are converted.
            var appDisplayName = ((NSString)NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleDisplayName")).ToString();
            var regexCrashLogFilePattern = new Regex("^(" + appDisplayName + "|" + Constants.InstallerNativeCrashFilePrefix + ").*.crash$");
            // Each header regex matches one labelled line through its newline, so Value is that
            // whole line, or empty when the label is absent.
            var regexExceptionType = new Regex(@"Exception Type:.*" + System.Environment.NewLine);
            var regexExceptionCodes = new Regex(@"Exception Codes:.*" + System.Environment.NewLine);
            var regexTimestamp = new Regex(@"Date/Time:.*" + System.Environment.NewLine);

            var environment = Locator.Current.GetService<IEnvironment>();
            var info = Locator.Current.GetService<IAppInfo>();

            if (!Directory.Exists(Constants.NativeCrashLogsPath))
            {
                return;
            }

            string[] crashFiles;
            try
            {
                crashFiles = Directory.GetFiles(Constants.NativeCrashLogsPath, "*.crash", SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                // A failure listing the directory is reported as Crash.Other; that type is not
                // fatal in WriteCrashLog, so it neither bumps the crash counter nor restarts or
                // exits the app.
                App.WriteCrashLog(Crash.Other, ex);
                return;
            }
            // The frequency counter goes up once per call when any .crash file is present,
            // including files the name filter later skips, not once per file.
            if (crashFiles.Length > 0)
            {
                IncrementCrashFrequencyCounter();
            }
            foreach (var crashFile in crashFiles)
            {
                var crashFilename = Path.GetFileName(crashFile);
                if (regexCrashLogFilePattern.IsMatch(crashFilename))
                {
                    try
                    {
                        // The converted report keeps the original file name but is written into
                        // CrashLogsPath.
                        var newCrashFilePath = Path.Combine(Constants.CrashLogsPath, Path.GetFileName(crashFile));
                        using (var fs = File.OpenWrite(newCrashFilePath))
                        {
                            using (var writer = new System.IO.StreamWriter(fs))
                            {
                                var originalCrashFileContents = File.ReadAllText(crashFile);
                                var exceptionType = "";
                                var exceptionCodes = "";
                                var exceptionTypeLine = regexExceptionType.Match(originalCrashFileContents).Value;
                                if (!string.IsNullOrWhiteSpace(exceptionTypeLine))
                                {
                                    // Takes everything after the first colon and trims it, so
                                    // "Exception Type:  X" becomes "X".
                                    exceptionType = exceptionTypeLine.Substring(exceptionTypeLine.IndexOf(':') + 1).Trim();
                                }

                                var exceptionCodesLiner = regexExceptionCodes.Match(originalCrashFileContents).Value;
                                if (!string.IsNullOrWhiteSpace(exceptionCodesLiner))
                                {
                                    // The codes are the text between the colon and " at ";
                                    // "Exception Codes: A at B" gives "A", and a line without " at
                                    // " leaves the codes empty.
                                    var codesStart = exceptionCodesLiner.IndexOf(':') + 1;
                                    var codesEnd = exceptionCodesLiner.IndexOf(" at ", codesStart);
                                    exceptionCodes = codesEnd >= 0 ? exceptionCodesLiner.Substring(codesStart, codesEnd - codesStart).Trim() : "";
                                }
                                var timestampLine = regexTimestamp.Match(originalCrashFileContents).Value;
                                // With no Date/Time line the value is empty, IndexOf returns -1
                                // and Substring(0) keeps it empty, so the parse below fails and
                                // the current UTC time is used.
                                timestampLine = timestampLine.Substring(timestampLine.IndexOf(':') + 1).Trim();
                                DateTimeOffset crashTimestamp;
                                if (!DateTimeOffset.TryParseExact(timestampLine, "yyyy'-'MM'-'dd HH':'mm':'ss'.'fff zzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out crashTimestamp))
                                {
                                    crashTimestamp = DateTimeOffset.UtcNow;
                                }

                                // A report naming thread 0 as the crashed thread counts as a
                                // foreground crash; this choice decides both the health metric and
                                // the CrashType label below.
                                var fatal = originalCrashFileContents.Contains("Thread 0 Crashed");

                                // we'll use this to duplicate data 
                                // onto our health metrics in aws
                                App.AddHealthMetric(fatal ? Crash.Foreground : Crash.Native);
                                // The header uses "\n" as its line break ({0}). CrashDescriptor
                                // hashes exception type plus codes, so identical native crashes
                                // share a descriptor. CrashType is Installer for
                                // installer-prefixed paths, otherwise Native_Foreground or Native.
                                writer.Write(@"[Metadata]{0}LogType: CrashReport{0}Process: {1}{0}Version: {2}{0}CrashDescriptor: {3}{0}OsBuildNumber: {4}{0}CrashType: {5}{0}CrashTimeUtc: {6}{0}{0}[Events]{0}{7}",
                                    "\n",
                                    info.SpectatorName,
                                    info.Version,
                                    (exceptionType + exceptionCodes).ToHashString(),
                                    environment.OS,
                                    crashFile.Contains(Constants.InstallerNativeCrashFilePrefix) ? "Installer" : fatal ? "Native_Foreground" : "Native",
                                    crashTimestamp.ToUnixTime(),
                                    originalCrashFileContents
                                    );
                                writer.Flush();
                            }
                        }
                        // The original is deleted only after the converted copy has been written
                        // and flushed; a failure anywhere leaves it in place for the next call and
                        // is only logged.
                        File.Delete(crashFile);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Couldn't move native crash.");
                    }
                }
            }
        }

        /// <summary>
        /// Runs startup in dependency order. The container must exist before BootstrapDirectories,
        /// which reads Info and so fills _appInfo. The logger and the metrics service resolve from
        /// the container, the metrics service also reads _appInfo, and the backtrace client
        /// captures the configured Logger. A null context throws before any state changes.
        /// </summary>
        public static void Init(StartupContext startup)
        {
            if (startup == null)
            {
                throw new ArgumentNullException(nameof(startup));
            }
            StartupArgs = startup.Args;

            // Default trace listeners are cleared first; BootstrapLogger later adds the Serilog
            // listener.
            Trace.Listeners.Clear();
            FodySetup.Validate();
            BootstrapStartup(startup);
            BootstrapServicePointManager();
            BootstrapUnhandledExceptions();
            BootstrapDependencyInjection();
            BootstrapDirectories();
            BootstrapLogger();
            BootstrapMetricsService();
            BootstrapBacktrace();
            JsonConvertConfig.Configure();
            Logger.Information("========== Application Initialized ==========");
            Logger.Information("========== {0} ==========", startup.LogLevel);
            if (startup.StartupSource == AppStartupFlags.Testing)
            {
                Logger.Information("========== Application In Testing Mode ==========");
            }
        }

        /// <summary>
        /// Applies a StartupContext to the global switches and publishes it. The LoggingLevel
        /// change takes effect at once on the built logger, and TrustCharlesProxy is read on each
        /// certificate check. The other fields are read when a crash or metric is written.
        /// </summary>
        public static void BootstrapStartup(StartupContext startup)
        {
            if (startup == null)
            {
                throw new ArgumentNullException(nameof(startup));
            }

            Logger.Information("========== {0} ==========", startup.LogLevel);
            if (startup.StartupSource == AppStartupFlags.Testing)
            {
                Logger.Information("========== Application In Testing Mode ==========");
            }
            LoggingLevel.MinimumLevel = startup.LogLevel;
            CrashSetting = startup.CrashSetting;
            WriteMetricsToDatabase = startup.WriteMetricsToDatabase;
            TrustCharlesProxy = startup.TrustCharlesProxy;
            _startupContextChanged.OnNext(startup);
        }

        /// <summary>
        /// Tunes the process-wide HTTP stack. Nagle and Expect: 100-continue are off, so small
        /// requests go out without delay or an extra round trip. The per-host connection limit
        /// scales with CPU count (8 cores give 96), MaxServicePoints 0 means no cap, and idle
        /// connections are dropped after 10000 ms, that is 10 seconds.
        /// </summary>
        public static void BootstrapServicePointManager()
        {
            ServicePointManager.UseNagleAlgorithm = false;
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.DefaultConnectionLimit = System.Environment.ProcessorCount * 12;
            ServicePointManager.MaxServicePoints = 0;
            ServicePointManager.MaxServicePointIdleTime = 10000;
            // Every HTTPS certificate check in the process goes through
            // HandleRemoteCertificateValidationCallback.
            ServicePointManager.ServerCertificateValidationCallback = HandleRemoteCertificateValidationCallback;
        }

        /// <summary>
        /// Accepts a certificate when no policy errors were found. With TrustCharlesProxy set, a
        /// failing certificate is also accepted if its issuer starts with a fixed proxy root CA
        /// name: the X509Certificate2 path also requires it to be unexpired, while the fallback on
        /// certificate.Issuer checks the name only. Every rejection is logged at Fatal level with
        /// the error flags.
        /// </summary>
        static bool HandleRemoteCertificateValidationCallback(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var valid = sslPolicyErrors == SslPolicyErrors.None;
            if (TrustCharlesProxy && !valid)
            {
                // the cert is not valid but we are using charles proxy 
                // and should trust it. 
                var x509Certificate2 = certificate as X509Certificate2;
                if (x509Certificate2 != null && x509Certificate2.NotAfter > DateTime.Now && x509Certificate2.IssuerName != null)
                {
                    if (x509Certificate2.IssuerName != null && x509Certificate2.IssuerName.Name != null &&
                        x509Certificate2.IssuerName.Name.StartsWith("C=NZ, S=Auckland, L=Auckland, O=XK72 Ltd, OU=http://charlesproxy.com/ssl, CN=\"Charles Proxy Custom Root Certificate", StringComparison.Ordinal))
                    {
                        return true;
                    }
                }

                if (certificate.Issuer.StartsWith("C=NZ, S=Auckland, L=Auckland, O=XK72 Ltd, OU=http://charlesproxy.com/ssl, CN=\"Charles Proxy Custom Root Certificate", StringComparison.Ordinal))
                {
                    return true;
                }
            }

            if (!valid)
            {
                Logger.Fatal("certificate not valid: reason: {reason}, certificate: {certificate}", sslPolicyErrors, certificate);
            }

            return valid;
        }

        /// <summary>
        /// Builds the container from the logger registration plus every Autofac module in this
        /// assembly, then wraps it in a Splat resolver that also resolves IDependencyResolver to
        /// itself.
        /// </summary>
        public static void BootstrapDependencyInjection()
        {
            var builder = new ContainerBuilder();

            builder.RegisterLogger();
            builder.RegisterAssemblyModules(Assembly.GetExecutingAssembly());

            _container = builder.Build();
            DependencyLocator = new AutofacDependencyResolver(_container);
            DependencyLocator.Register(() => DependencyLocator, typeof(IDependencyResolver));
        }

        /// <summary>
        /// Creates the storage tree from IAppInfo paths; CreateDirectory also creates missing
        /// parents. Reading Info here is what fills _appInfo for BootstrapMetricsService.
        /// </summary>
        public static void BootstrapDirectories()
        {
            // local storage - will contain our database and other local files
            if (!Directory.Exists(Info.LocalStoragePath))
            {
                Directory.CreateDirectory(Info.LocalStoragePath);
            }

            // database directory - will contain our database
            if (!Directory.Exists(Info.DatabaseStoragePath))
            {
                Directory.CreateDirectory(Info.DatabaseStoragePath);
            }

            // logs folder - store log files here
            if (!Directory.Exists(Info.LogsPath))
            {
                Directory.CreateDirectory(Info.LogsPath);
            }

            // crash logs path
            if (!Directory.Exists(Info.CrashLogsPath))
            {
                Directory.CreateDirectory(Info.CrashLogsPath);
            }

            // crash reports path
            if (!Directory.Exists(Info.BacktraceReportsPath))
            {
                Directory.CreateDirectory(Info.BacktraceReportsPath);
            }

            // thumbnail cache path
            if (!Directory.Exists(Info.ThumbnailsPath))
            {
                Directory.CreateDirectory(Info.ThumbnailsPath);
            }

            // this day thumbnail cache path
            if (!Directory.Exists(Info.ThisDayThumbnailsPath))
            {
                Directory.CreateDirectory(Info.ThisDayThumbnailsPath);
            }
        }

        public static void BootstrapLogger()
        {
            LoggerConfiguration loggerConfiguration = new LoggerConfiguration();
            KindleLogFormat10Uploader kindleLogFormat10Uploader = _container.Resolve<KindleLogFormat10Uploader>();
            BusinessMetricUploader sdkMetricUploader = _container.Resolve<BusinessMetricUploader>();
            LogUploader kindleLogFormat11Uploader= _container.Resolve<LogUploader>();
            TickTockTimer timer = _container.Resolve<TickTockTimer>();
            IAppSettings appSettings = _container.Resolve<IAppSettings>();

            // All sinks sit under the LoggingLevel switch. The main log takes new LogEventLevel(),
            // which is Verbose, so it keeps whatever the switch passes, and its sink is registered
            // in Splat through registerSink. The error log takes only Error and Fatal. Both have a
            // 10 MB (10,485,760 byte) size limit, and the health and business sinks get 5 MB
            // (5,242,880 bytes).
            loggerConfiguration
                .MinimumLevel.ControlledBy(LoggingLevel)
                .WriteTo.AmazonLog(kindleLogFormat11Uploader, Path.Combine(Info.LogsPath,"SolraBex.log"), new LogEventLevel(),
                    outputTemplate:
                    "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10 * 1024 * 1024,
                    registerSink:
                        sink => Locator.CurrentMutable.RegisterConstant(sink, typeof(IAmazonLogs)))
                .WriteTo.AmazonLog(kindleLogFormat11Uploader, Path.Combine(Info.LogsPath, "SolraBex.error.log"), 
                            LogEventLevel.Error, 
                            outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}", 
                            fileSizeLimitBytes: 10 * 1024 * 1024)
                .WriteTo.Pmet(kindleLogFormat10Uploader, Path.Combine(Info.LogsPath, "SolraBex.health.log"), timer, appSettings, 5 * 1024 * 1024, 25)
                .WriteTo.BusinessMetrics(sdkMetricUploader, Path.Combine(Info.LogsPath, "SolraBex.business.log"), timer, appSettings, 5 * 1024 * 1024, 5)
                .WriteTo.CrashReport(Info.CrashLogsPath + "/");

            // Log.Logger is replaced only here, so Logger and all Log.* calls go through these
            // sinks from this point on.
            Log.Logger = loggerConfiguration.CreateLogger();

            // logged internal errors will appear in the debugger via the serilog trace listener.
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new SerilogTraceListener(){Name = "Serilog"});
        }

        /// <summary>
        /// Reads _appInfo directly rather than Info, so it fails if Info was never read; Init reads
        /// it in BootstrapDirectories first.
        /// </summary>
        public static void BootstrapMetricsService()
        {
            var deviceInfoManager = new DeviceInfoManager(_appInfo.DeviceSerialId, _appInfo.DeviceTypeId, _appInfo.LogsPath, Environment.OSModel, null, Environment.Localization.AmazonRegion);
            var configuration = _container.Resolve<IMetricsClientConfiguration>();
            var feedbackProvider = _container.Resolve<IFeedbackProvider>();
            _metricsService = new MetricsService(configuration, deviceInfoManager, feedbackProvider);
        }

        /// <summary>
        /// Passes the current Logger, so it must run after BootstrapLogger for the client to get
        /// the configured logger; the customer info is resolved as a Mutable wrapper.
        /// </summary>
        public static void BootstrapBacktrace()
        {
            var customerInfo = _container.Resolve<Mutable<ICustomerInfo>>();
            _amazonBacktraceClient = new AmazonBacktraceClient(customerInfo, Info, Settings, Logger);
        }

        /// <summary>
        /// These delegate to the shared CrashFrequencyHelper; WriteCrashLog and
        /// PrepareNativeCrashLogsForUpload increment the counter, and WriteCrashLog compares the
        /// returned count with 10.
        /// </summary>
        public static void DeleteCrashFrequencyCounter()
        {
            CrashFrequencyHelper.Instance.DeleteContents();
        }

        public static int IncrementCrashFrequencyCounter()
        {
            return CrashFrequencyHelper.Instance.IncrementCrashFrequencyCounter();
        }

        public static void KillThisInstanceIfCrashedTooFrequently([CanBeNull] Action onKill=null)
        {
            CrashFrequencyHelper.Instance.KillThisInstanceIfCrashedTooFrequently(onKill);
        }
        #endregion

        #region Metric Methods ----------------------------------------------

        /// <summary>
        /// Maps the launch source to the tag of a SessionStart business metric; for example,
        /// Updated gives UpgradeRestart, while Restart and any flag not listed, such as Testing,
        /// fall back to AppOpened.
        /// </summary>
        public static void AddSessionStartBusinessMetric([NotNull] StartupContext startup)
        {
            if (startup == null)
            {
                throw new ArgumentNullException(nameof(startup));
            }
            var sessionStartSource = SessionStartSource.AppOpened;
            switch (startup.StartupSource)
            {
                default:
                    sessionStartSource = SessionStartSource.AppOpened;
                    break;
                case AppStartupFlags.Installed:
                    sessionStartSource = SessionStartSource.NewInstall;
                    break;
                case AppStartupFlags.Updated:
                    sessionStartSource = SessionStartSource.UpgradeRestart;
                    break;
                case AppStartupFlags.AutoStart:
                    sessionStartSource = SessionStartSource.Startup;
                    break;
                case AppStartupFlags.Restart:
                    sessionStartSource = SessionStartSource.AppOpened;
                    break;
                case AppStartupFlags.StartMenu:
                    sessionStartSource = SessionStartSource.AppOpenedFromStartMenu;
                    break;
                case AppStartupFlags.Desktop:
                    sessionStartSource = SessionStartSource.AppOpenedFromDesktop;
                    break;
                case AppStartupFlags.AutoPlay:
                    sessionStartSource = SessionStartSource.AppOpenedFromAutoplay;
                    break;
            }
            AddBusinessMetric(BusinessMetrics.SessionStart, eventTag: sessionStartSource.ToString());
        }

        /// <summary>
        /// Both overloads build the event with the current customer info and pass it to
        /// AddBusinessMetricCore.
        /// </summary>
        public static void AddBusinessMetric(
            BusinessMetrics eventName, 
            long eventCount = 1, 
            string eventTag = null, 
            string pageName = null,
            string status = null, 
            LogEventLevel level = LogEventLevel.Information)
        {
            var customerInfo = ResolveCustomerInfo();
            var metric = BusinessMetricEvent.Fire(customerInfo, eventName, eventCount, eventTag, pageName, level, status);
            AddBusinessMetricCore(metric);
        }

        public static void AddBusinessMetric([NotNull] Dictionary<BusinessMetricFields, object> fields, LogEventLevel level = LogEventLevel.Information)
        {
            if (fields == null)
            {
                throw new ArgumentNullException(nameof(fields));
            }
            var customerInfo = ResolveCustomerInfo();
            var metric = BusinessMetricEvent.Fire(customerInfo, fields, level);
            AddBusinessMetricCore(metric);
        }

        /// <summary>
        /// Returns the cached customer info or else tries the container; a failed resolve returns
        /// UnknownCustomer without caching, so the next call tries again.
        /// </summary>
        static ICustomerInfo ResolveCustomerInfo()
        {
            if (_customerInfo == null && !_container.TryResolve(out _customerInfo))
            {
                return CustomerInfo.UnknownCustomer;
            }
            return _customerInfo;
        }

        /// <summary>
        /// Every metric is logged and turned into a feedback request; the database copy is added
        /// only when the startup context enabled WriteMetricsToDatabase.
        /// </summary>
        static void AddBusinessMetricCore(BusinessMetricEvent metric)
        {
            Logger.Write(metric);
            TriggerFeedbackRequest(metric);
            if (WriteMetricsToDatabase)
            {
                MetricsDb.AddBusinessMetric(metric.Fields);
            }
        }

        /// <summary>
        /// Joins event name, page name and tag with underscores; missing fields join as empty, so
        /// event SessionStart with no page and tag AppOpened gives "SessionStart__AppOpened".
        /// </summary>
        static void TriggerFeedbackRequest(BusinessMetricEvent metric)
        {
            object eventName;
            object pageName;
            object eventTag;
            metric.Fields.TryGetValue(BusinessMetricFields.EVENT_NAME, out eventName);
            metric.Fields.TryGetValue(BusinessMetricFields.PAGE_NAME, out pageName);
            metric.Fields.TryGetValue(BusinessMetricFields.EVENT_TAG, out eventTag);
            var contextName = string.Join("_", eventName, pageName, eventTag);
            EventService.Publish(new FeedbackRequestEvent(contextName));
        }

        /// <summary>
        /// Counters of enums marked WindowedMetric are queued and summed. Others are written at
        /// once with the enum type name as metric name and the value name as counter, so
        /// HealthMetrics.Fatal.BacktraceFailed becomes counter "Fatal:BacktraceFailed" unless Fatal
        /// is windowed.
        /// </summary>
        public static void AddHealthMetric(Enum counterName, long counterValue = 1, string message = null, LogEventLevel level = LogEventLevel.Information)
        {
            if (counterName == null)
            {
                throw new ArgumentNullException(nameof(counterName));
            }
            if (IsWindowedMetric(counterName))
            {
                QueueWindowedMetric(counterName, counterValue);
                return;
            }
            AddHealthMetric(counterName.GetType().Name, new Dictionary<string, long> { { counterName.ToString(), counterValue } }, message, level);
        }

        /// <summary>
        /// Unlike AddHealthMetric(Enum), the pivot overloads skip the windowed check and always
        /// record at once.
        /// </summary>
        public static void AddHealthMetricWithPivot(Enum counterName, Enum pivotName, long counterValue = 1, string message = null, LogEventLevel level = LogEventLevel.Information)
        {
            if (counterName == null)
            {
                throw new ArgumentNullException(nameof(counterName));
            }
            if (pivotName == null)
            {
                throw new ArgumentNullException(nameof(pivotName));
            }
            // FromSingle turns the one pivot into the sequence that the plural overload takes.
            AddHealthMetricWithPivots(counterName, pivotName.FromSingle(), counterValue, message, level);
        }

        public static void AddHealthMetricWithPivots(Enum counterName, IEnumerable<Enum> pivotNames, long counterValue = 1, string message = null, LogEventLevel level = LogEventLevel.Information)
        {
            if (counterName == null)
            {
                throw new ArgumentNullException(nameof(counterName));
            }
            if (pivotNames == null)
            {
                throw new ArgumentNullException(nameof(pivotNames));
            }
            AddHealthMetric(counterName.GetType().Name, new Dictionary<string, long> { { counterName.ToString(), counterValue } }, message, level, pivotNames);
        }

        /// <summary>
        /// Logs the event through PmetEvent, then fills one metric entry for the app's domain and
        /// source. Each dictionary entry becomes a counter named "name:key", and each pivot becomes
        /// a string keyed by its enum type name. Needs BootstrapMetricsService and a filled
        /// _appInfo.
        /// </summary>
        public static void AddHealthMetric(string name, IDictionary<string, long> counters, string message = null, LogEventLevel level = LogEventLevel.Information, IEnumerable<Enum> pivotNames = null)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            if (counters == null)
            {
                throw new ArgumentNullException(nameof(counters));
            }
            var appInfo = _container.Resolve<IAppInfo>();
            Logger.Write(PmetEvent.Fire(appInfo, name, counters, message, level, pivotNames));
            var metricEntry = _metricsService.CreateMetricEntry(appInfo.PmetDomain, appInfo.PmetSource);
            foreach (var counter in counters)
            {
                metricEntry.AddCounter(name + ":" + counter.Key, counter.Value);
            }
            foreach (var pivotName in pivotNames ?? Enumerable.Empty<Enum>())
            {
                // The SoftwareVersion.CurrentVersion pivot is replaced by the app's version
                // string; any other pivot records its enum value name.
                var pivotValue = pivotName is Pivots.SoftwareVersion && (Pivots.SoftwareVersion)pivotName == Pivots.SoftwareVersion.CurrentVersion ? _appInfo.Version : pivotName.ToString();
                metricEntry.AddString(pivotName.GetType().Name, pivotValue);
            }
            _metricsService.Record(metricEntry);
            if (WriteMetricsToDatabase)
            {
                MetricsDb.AddHealthMetric(name, counters, message, level);
            }
        }

        /// <summary>
        /// Builds one Rx pipeline on first use. Pairs are grouped by counter, each group closes
        /// after the window seconds declared on its enum type (counted from the group's first
        /// value), and the sum is written as one health metric. With a 60-second window, values 1,
        /// 2 and 3 give one counter of 6.
        /// </summary>
        static void QueueWindowedMetric(Enum metric, long value)
        {
            if (_windowSubscription == null)
            {
                _windowSubscription = WindowSubject
                    .GroupByUntil(tuple => tuple.Item1, grouped =>
                        Observable.Timer(TimeSpan.FromSeconds(GetWindowSeconds(grouped.Key))))
                    .Subscribe(groupedMetrics =>
                    {
                        Enum counter = groupedMetrics.Key;
                        groupedMetrics.Select(tuple => tuple.Item2).Sum().Subscribe(valueSum =>
                        {
                            // The string overload is called so the sum is recorded directly
                            // instead of being queued again as a windowed metric.
                            AddHealthMetric(counter.GetType().Name, new Dictionary<string, long>{{counter.ToString(), valueSum}});
                        });
                    });
            }
            // The pair is pushed only after the subscription exists, so even the first value lands
            // in a group.
            WindowSubject.OnNext(new ValueTuple<Enum, long>(metric, value));
        }

        /// <summary>
        /// A counter is windowed when its enum type carries WindowedMetricAttribute, so every value
        /// of that enum behaves alike; inherited attributes count too.
        /// </summary>
        static bool IsWindowedMetric(Enum counterName)
        {
            if (counterName.GetType().GetCustomAttributes(typeof(WindowedMetricAttribute), true).FirstOrDefault() is WindowedMetricAttribute)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called only for group keys that passed IsWindowedMetric, which is why a missing
        /// attribute is treated as an argument error.
        /// </summary>
        static int GetWindowSeconds(Enum counterName)
        {
            var metric = counterName.GetType().GetCustomAttributes(typeof(WindowedMetricAttribute), true).FirstOrDefault() as WindowedMetricAttribute;
            if (metric != null)
            {
                return metric.WindowSeconds;
            }
            throw new ArgumentException("Counter must have the WindowedMetric attribute.");
        }
        #endregion

        #region Crash Methods -----------------------------------------------

        /// <summary>
        /// Routes three kinds of unhandled errors into WriteCrashLog through the handlers below,
        /// each as Crash.App except AppDomain crashes raised from SuperSocket code.
        /// </summary>
        static void BootstrapUnhandledExceptions()
        {
            TaskScheduler.UnobservedTaskException += OnTaskSchedulerOnUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainOnUnhandledException;
            RxApp.DefaultExceptionHandler = Observer.Create<Exception>(OnRxAppUnhandledException);
        }

        public static void UnhandledException([NotNull] Exception e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            WriteCrashLog(Crash.App, e, "UnhandledException");
        }

        [SuppressMessage("ReSharper", "MemberCanBeMadeStatic.Local")]
        static void OnRxAppUnhandledException(Exception e)
        {
            WriteCrashLog(Crash.App, e, "RxUnhandledException");
        }

        [SuppressMessage("ReSharper", "MemberCanBeMadeStatic.Local")]
        static void OnTaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // Marking the exception observed before logging keeps the runtime from treating it as
            // an unobserved task fault.
            unobservedTaskExceptionEventArgs.SetObserved();
            WriteCrashLog(Crash.App, unobservedTaskExceptionEventArgs.Exception, "UnobservedTaskException");
        }

        [SuppressMessage("ReSharper", "MemberCanBeMadeStatic.Local")]
        static void OnCurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            var e = (Exception)unhandledExceptionEventArgs.ExceptionObject;
            var type = Crash.App;
            // TargetSite may be null, hence the ?. chain. A crash thrown by a method of the
            // SuperSocket assembly becomes Crash.SuperSocket, which WriteCrashLog treats as
            // non-fatal, so it never leads to a restart or exit.
            if (e.TargetSite?.DeclaringType?.Assembly == SuperSocketAssembly)
            {
                type = Crash.SuperSocket;
            }
            WriteCrashLog(type, e, "UnhandledException");
        }

        /// <summary>
        /// Sends the crash to the backtrace client in the background and logs a CrashReportEvent;
        /// for App or Foreground crashes it also records a Fatal health metric and bumps the
        /// frequency counter. It then shows the dialog or goes straight to RestartOrExit, according
        /// to the ShowCrash flag of the effective setting (the argument if given, else the global
        /// CrashSetting).
        /// </summary>
        public static void WriteCrashLog(Crash type, [NotNull] Exception e, [CanBeNull] string source = null, CrashSetting? crashSetting = null)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }
            var localCrashSetting = crashSetting ?? CrashSetting;
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            var crashDescriptor = GetCrashDescriptor(e, source);
            var crashType = GetCrashType(type);
            var crashArtifact = GetCrashArtifact(e, source);
            // The report is not awaited; a faulted send only adds a BacktraceFailed health metric
            // and an error log entry.
            _amazonBacktraceClient?.SendCrashReport(e, type).ContinueWith(t =>
            {
                if (t.IsFaulted || t.Exception != null)
                {
                    App.AddHealthMetric(HealthMetrics.Fatal.BacktraceFailed);
                    Log.Error(t.Exception, "Failed to report crash to backtrace");
                }
            });

            // always log as CrashReport event and increment crash frequency counter
            Logger.Write(CrashReportEvent.Create(Info, Environment, crashDescriptor, crashType, crashArtifact, source));

            // Only App and Foreground are fatal; any other type is logged but does not increment
            // the counter or lead to a restart or exit.
            var fatal = type == Crash.App || type == Crash.Foreground;
            if (fatal)
            {
                AddHealthMetric(type, level: LogEventLevel.Fatal);
                int crashCount = IncrementCrashFrequencyCounter();
                // From the tenth counted crash on, each further crash writes a warning and a
                // RestartedTooManyTimes metric; this method itself does not stop the app because
                // of the count.
                if (crashCount >= 10)
                {
                    Logger.Warning("App crashed {count} times, shutting down on next restart.", crashCount);
                    AddHealthMetric(Fatal.RestartedTooManyTimes);
                }
            }

            // show the crash dialog, logic varies depending on product features 
            if (localCrashSetting.HasFlag(CrashSetting.ShowCrash))
            {
                ShowCrashDialogAndThenRestartOrExit(fatal, localCrashSetting, crashDescriptor, crashType, crashArtifact, source);
            }
            else
            {
                RestartOrExit(fatal, localCrashSetting);
            }
        }

        /// <summary>
        /// Does nothing for non-fatal crashes; for fatal ones the ExitApp flag chooses Kill,
        /// otherwise the app restarts with no arguments.
        /// </summary>
        public static void RestartOrExit(bool fatal, CrashSetting crashSetting)
        {
            if (fatal)
            {
                if (crashSetting.HasFlag(CrashSetting.ExitApp))
                {
                    var shutdown = DependencyLocator.GetService<IAppShutdown>();
                    shutdown.Kill();
                }
                else
                {
                    var restart = DependencyLocator.GetService<IAppRestart>();
                    restart.Restart();
                }
            }
        }

        // this instance of the app crashed, display a crash dialog and when the user closes the dialog
        // the app should exit or restart (depending on the severity and the flags passed)
        static void ShowCrashDialogAndThenRestartOrExit(bool fatal, CrashSetting crashSetting, string crashDescriptor, string crashType, string crashArtifact, string contentType)
        {
            // The restart or exit runs once the dialog task ends in any state, faulted included,
            // because ContinueWith is given no continuation options; contentType receives the
            // crash source.
            var dialogs = Locator.Current.GetService<IDialogService>();
            dialogs.ShowCrash(crashDescriptor, crashType, crashArtifact, contentType).ContinueWith(t =>
            {
                RestartOrExit(fatal, crashSetting);
            });
        }

        /// <summary>
        /// For example, Crash.App gives "Managed_App".
        /// </summary>
        static string GetCrashType(Crash type)
        {
            return $"Managed_{type}";
        }

        /// <summary>
        /// Builds the readable crash text after unwrapping an AggregateException: an optional
        /// Source line, then the exception's ToString, its demystified form and a JSON dump, each
        /// under a bracketed heading.
        /// </summary>
        static string GetCrashArtifact(Exception e, [CanBeNull] string source)
        {
            var sb = new StringBuilder();
            if (e is AggregateException)
            {
                e = ((AggregateException) e).TryUnwrap();
            }
            if (!string.IsNullOrWhiteSpace(source))
            {
                sb.AppendLine("Source: " + source);
            }
            sb.AppendLine();
            sb.AppendLine("[Exception]");
            sb.AppendLine();
            sb.AppendLine(e.ToString());
            sb.AppendLine();
            sb.AppendLine("[Demystified Exception]");
            sb.AppendLine();
            sb.AppendLine(e.Demystify().ToString());
            sb.AppendLine();
            sb.AppendLine("[Exception JSON]");
            sb.AppendLine();

            // A serialization failure is caught and its text written in place of the JSON, so the
            // artifact is still returned.
            try
            {
                var serializerSettings = new JsonSerializerSettings
                {
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateFormatString = "yyyy-MM-ddTHH:mm:ss.fffZ",
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                    DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                    ContractResolver = new ExceptionContractResolver(),
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    TypeNameHandling = TypeNameHandling.None,
                    NullValueHandling = NullValueHandling.Ignore
                };
                // Adding the converter routes any NSDictionary values in the exception graph
                // through it during serialization.
                serializerSettings.Converters.Add(new NSDictionaryConverter());
                var exceptionJson = JsonConvert.SerializeObject(e, Formatting.Indented, serializerSettings);
                sb.AppendLine(exceptionJson);
            }
            catch (Exception exception)
            {
                sb.AppendLine("*** failed to serialize exception to JSON ***");
                sb.AppendLine(exception.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Produces a hash that groups crashes of the same kind from the source plus, for each
        /// exception in the inner chain, its source, target site, type and HResult, with extra
        /// fields for SQLite, argument and HTTP response exceptions. Messages are included only for
        /// HTTP response exceptions, so the same crash with different message text hashes alike.
        /// </summary>
        static string GetCrashDescriptor([NotNull] Exception e, string source)
        {
            if (e is AggregateException)
            {
                e = ((AggregateException) e).TryUnwrap();
            }

            if (e is OutOfMemoryException)
            {
                // this method can do some pretty huge string manipulation that 
                // can push us over the edge and cause another out of memory exception. 
                return "OutOfMemoryException";
            }

            var nextInnerException = e;
            var text = new StringBuilder();
            // A null source appends nothing, so it simply drops out of the hash input.
            text.Append(source);
            do
            {
                if (nextInnerException is SQLiteException)
                {
                    var sqlException = (nextInnerException as SQLiteException);
                    text.Append(sqlException.ExtendedResult);
                }
                if (nextInnerException is ArgumentException)
                {
                    var argumentException = (nextInnerException as ArgumentException);
                    text.Append(argumentException.ParamName);
                }
                if (nextInnerException is AmazonHttpResponseException)
                {
                    var httpException = (nextInnerException as AmazonHttpResponseException);
                    text.Append(httpException.StatusCode);
                    text.Append(httpException.Message);
                }
                text.Append(nextInnerException.Source);
                text.Append(nextInnerException.TargetSite);
                text.Append(nextInnerException.GetType());
                text.Append(nextInnerException.HResult);
                // The do loop follows InnerException until null, so the outermost exception is
                // always included.
                nextInnerException = nextInnerException.InnerException;
            } while (nextInnerException != null);

            return text.ToString().ToHashString();
        }

        #endregion
    }
}
