/*
 * Reloads a settings database whenever its file on disk is created, changed or renamed to, and
 * calls WatcherChangedAction only when the load reports different values. A derived class must
 * call SetupWatcher with its database before any reload can happen; Dispose stops watching.
 */
using System;
using System.IO;
using Amazon.CloudDrive.Database;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Base of settings backed by a settings file: when the file changes on disk it is loaded
    /// again, and WatcherChangedAction runs if the values changed.
    /// </summary>
    public abstract class ReloadSettingsOnChange : IDisposable
    {
        private ISettingsDatabase _db;
        private FileSystemWatcher _watcher;

        protected void SetupWatcher([NotNull] ISettingsDatabase db)
        {
            _db = db ?? throw new ArgumentNullException(nameof(db));
            var directory = Path.GetDirectoryName(Path.GetFullPath(db.SettingsPath));
            // The watcher needs an existing directory, so it is created if missing.
            Directory.CreateDirectory(directory);
            _watcher = new FileSystemWatcher(directory, Path.GetFileName(db.SettingsPath));
            // A deleted file raises no reload; the loaded values stay as they were.
            _watcher.Changed += (s, e) => Reload();
            _watcher.Created += (s, e) => Reload();
            _watcher.Renamed += (s, e) => Reload();
            _watcher.EnableRaisingEvents = true;
        }

        protected virtual void WatcherChangedAction()
        {
            App.Logger.Information("Settings reloaded from {Path}", _db.SettingsPath);
        }

        private void Reload()
        {
            try
            {
                // A load that fails or finds the same values triggers no action.
                if (_db.Load(out var changed) && changed)
                {
                    WatcherChangedAction();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here so they do not escape on the watcher's thread.
                App.Logger.Warning(ex, "Failed to reload settings from {Path}", _db.SettingsPath);
            }
        }

        public void Dispose()
        {
            // Safe to call more than once or before SetupWatcher, as the watcher may be null.
            _watcher?.Dispose();
            _watcher = null;
        }
    }
}
