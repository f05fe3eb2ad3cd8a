/*
 * Removes launch arguments that start with any of three prefixes from a copy of an argument array.
 * It also reports whether a startup context counts as user-initiated, by checking its source
 * against a fixed table of eight flags. The two methods share no state, and each reads only its
 * own static table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.CloudDrive.StartupTasks;

namespace Amazon.CloudDrive.Helpers
{
    public static class ArgsFilter
    {
        private static readonly string[] _blackListedArgsForAppRestart =
        {
            "--source",
            "--enable",
            "-e"
        };

        private static readonly AppStartupFlags[] _userInitiatedStartupFlags =
        {
            AppStartupFlags.None,
            AppStartupFlags.Installed,
            AppStartupFlags.StartMenu,
            AppStartupFlags.Desktop,
            AppStartupFlags.AutoPlay,
            AppStartupFlags.TrayActive,
            AppStartupFlags.TrayInactive,
            AppStartupFlags.RestartFromSignout
        };

        public static List<string> Filter(string[] args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));

            var filteredArgs = args.ToList();

            foreach (var arg in _blackListedArgsForAppRestart)
            {
                // The match is an ordinal prefix test, so "--source=x" and "-ex" are dropped as
                // well. Removal runs on the list copy, and the caller's array is left unchanged.
                filteredArgs.RemoveAll(x => x.StartsWith(arg, StringComparison.Ordinal));
            }

            return filteredArgs;
        }

        public static bool IsUserInitiatedStartup(StartupContext args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            // Any source value outside the eight listed flags returns false.
            return _userInitiatedStartupFlags.Contains(args.StartupSource);
        }
    }
}
