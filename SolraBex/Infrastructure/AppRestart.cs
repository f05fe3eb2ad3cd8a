using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Starts this program again with its own arguments, marked as a restart ("--source-restart"
    /// plus the arguments given), and quits this instance. A process already restarting or quitting starts no
    /// other instance.
    /// </summary>
    public class AppRestart : IAppRestart
    {
        private const string RestartArgument = "--source-restart";
        private static readonly object Gate = new object();
        private static readonly TimeSpan ReasonlessRestartDelay = TimeSpan.FromSeconds(1);
        private readonly IAppShutdown _appShutdown;
        private readonly ILogger _logger;

        public AppRestart([NotNull] IAppShutdown appShutdown, [NotNull] ILogger logger)
        {
            _appShutdown = appShutdown ?? throw new ArgumentNullException(nameof(appShutdown));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Restart()
        {
            Restart(Array.Empty<string>());
        }

        public void Restart(params string[] additionalArgs)
        {
            // The program's own arguments (after its path, the first) less its source and mode
            // (ArgsFilter); a later --source-* argument wins, so the additional ones can name another source.
            var arguments = Helpers.ArgsFilter.Filter(App.StartupArgs.Skip(1).ToArray()).Append(RestartArgument).Concat(additionalArgs ?? Array.Empty<string>()).ToList();
            // A restart without a reason of its own (the token watcher's, a crash's) waits a moment first: sign-out
            // deletes the refresh token, which trips the token watcher too, and the sign-out's restart is the one kept.
            if (additionalArgs == null || additionalArgs.Length == 0)
            {
                Thread.Sleep(ReasonlessRestartDelay);
            }
            lock (Gate)
            {
                if (App.ShuttingDown)
                {
                    _logger.Information("Already quitting: no restart with {Arguments}", arguments);
                    return;
                }
                App.ShuttingDown = true;
            }
            _logger.Information("Restarting the app with {Arguments}", arguments);
            try
            {
                Process.Start(StartInfo(arguments));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to start a new instance of the app");
            }
            _appShutdown.Quit();
        }

        /// <summary>
        /// How this program is started: its executable, or the runtime host with the app's
        /// assembly, followed by the arguments.
        /// </summary>
        internal static ProcessStartInfo StartInfo(IEnumerable<string> arguments)
        {
            var executable = System.Environment.ProcessPath;
            var startInfo = new ProcessStartInfo(executable) { UseShellExecute = false };
            if (Path.GetFileNameWithoutExtension(executable) == "dotnet")
            {
                startInfo.ArgumentList.Add((Assembly.GetEntryAssembly() ?? typeof(App).Assembly).Location);
            }
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }
            return startInfo;
        }
    }
}
