/*
 * Signs the customer out through the auth service, then restarts the application with a sign-out
 * flag unless the caller passes false.
 */
using System;
using System.Threading.Tasks;
using Amazon.Auth.Map;

namespace Amazon.CloudDrive.Infrastructure
{
    public class CustomerSignOut : ICustomerSignOut
    {
        private readonly IAuthService _service;
        private readonly IAppRestart _appRestart;
        private readonly IAppStartup _appStartup;

        public CustomerSignOut(IAuthService service, IAppRestart appRestart, IAppStartup appStartup)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _appRestart = appRestart ?? throw new ArgumentNullException(nameof(appRestart));
            _appStartup = appStartup ?? throw new ArgumentNullException(nameof(appStartup));
        }

        public async Task SignOut(bool shouldRestart = true)
        {
            // The restart is requested only after the sign-out task completes. If sign-out throws,
            // no restart happens.
            await _service.SignOutAsync().ConfigureAwait(false);
            if (shouldRestart)
            {
                // When shouldRestart is false, the caller must handle what follows sign-out
                // itself.
                _appRestart.Restart("--signout");
            }
        }
    }
}
