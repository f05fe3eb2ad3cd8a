using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Serilog;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Handles Map returning InvalidRefreshToken errors by deleting the current token and then restarting the app so that the user is shown an authentication dialog.
    /// </summary>
    public class AppRestartInvalidRefreshTokenHandler : IInvalidRefreshTokenHandler
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly IAppRestart _appRestart;
        private readonly IAppStartup _appStartup;

        /// <summary>
        /// Creates a new handler.
        /// </summary>
        public AppRestartInvalidRefreshTokenHandler([NotNull] ITokenProvider tokenProvider, [NotNull] IAppRestart appRestart, [NotNull] IAppStartup appStartup)
        {
            if (tokenProvider is null)
            {
                throw new ArgumentNullException(nameof(tokenProvider));
            }

            if (appRestart is null)
            {
                throw new ArgumentNullException(nameof(appRestart));
            }

            if (appStartup is null)
            {
                throw new ArgumentNullException(nameof(appStartup));
            }

            _tokenProvider = tokenProvider;
            _appRestart = appRestart;
            _appStartup = appStartup;
        }

        /// <summary>
        /// Deletes the stored tokens and restarts the app.
        /// </summary>
        /// <returns>
        /// If the task succeeds, returns true if the refresh condition failure should resume with a token refresh retry,
        /// false if the resume should instead retry with the normal authentication path. If the current task
        /// fails, return value will be ignored.
        /// </returns>
        public Task<bool> Handle()
        {
            // When the app is already shutting down, nothing is removed or restarted.
            if (App.ShuttingDown)
            {
                // Returns true without removing tokens or restarting, which avoids starting a
                // second restart during shutdown.
                return Task.FromResult(true);
            }

            // The startup status is cleared before the tokens are removed and the app restarts, so
            // the next launch goes through the sign-in path.
            _appStartup.SetApplicationStartupStatus(false);
            _tokenProvider.RemoveStoredTokens();
            // The restart runs synchronously before the task completes; the result is set only
            // after Restart returns.
            _appRestart.Restart();

            return Task.FromResult(true);
        }
    }
}
