using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Restarts the app instead of showing the Auth window and returns null. If this is called then it means all of our external
    /// links are using the wrong session type.
    /// </summary>
    public class AppRestartAuthPortalWindow : IAuthPortalWindow
    {
        private readonly IAppRestart _appRestart;
        private readonly ILogger _logger;

        public AppRestartAuthPortalWindow(
            IAppRestart appRestart,
            ILogger logger)
        {
            _appRestart = appRestart ?? throw new ArgumentNullException(nameof(appRestart));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Logs at fatal level and restarts instead of showing a window; the task completes at once
        /// with a default, null result, so callers have to handle null.
        /// </summary>
        public Task<AuthPortalResult> ShowAuthPortal()
        {
            _logger.Fatal("Auth service is requesting that auth window be shown after application has already successfully authorized.");
            _appRestart.Restart();

            return Task.FromResult(default(AuthPortalResult)!) ?? throw new InvalidOperationException();
        }
    }
}
