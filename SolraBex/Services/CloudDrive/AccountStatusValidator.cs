/*
 * Turns the account-info call into an AccountInfoStatus. The Status string is parsed
 * case-insensitively against the enum names; a failed call, a missing body or an unrecognised
 * status all map to ERROR. IsAccountValid accepts ACTIVE alone, and SignOut hands off to
 * ICustomerSignOut.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Asks the service for the account's status after sign-in; only an ACTIVE account may use
    /// the app. A failed request counts as ERROR.
    /// </summary>
    public class AccountStatusValidator : IAccountStatusValidator
    {
        private readonly ICloudDriveService _service;
        private readonly ICustomerSignOut _customerSignOut;
        private readonly Serilog.ILogger _logger;

        public AccountStatusValidator(ICloudDriveService service, ICustomerSignOut customerSignOut, Serilog.ILogger logger)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _customerSignOut = customerSignOut ?? throw new ArgumentNullException(nameof(customerSignOut));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<AccountInfoStatus> ValidateAccountStatus()
        {
            var response = await _service.GetAccountInfo().ConfigureAwait(false);
            // E.g. a Status of "active" parses to ACTIVE. A null Data gives a null string, which
            // TryParse rejects, so that case also returns ERROR.
            if (!response.IsSuccessStatusCode || !Enum.TryParse(response.Data?.Status, true, out AccountInfoStatus status))
            {
                _logger.Warning("Could not read the account status: {0}", response);
                return AccountInfoStatus.ERROR;
            }

            _logger.Information("Account status {0}", status);
            return status;
        }

        public bool IsAccountValid(AccountInfoStatus status) => status == AccountInfoStatus.ACTIVE;

        public Task SignOut(bool shouldRestart = false) => _customerSignOut.SignOut(shouldRestart);
    }
}
