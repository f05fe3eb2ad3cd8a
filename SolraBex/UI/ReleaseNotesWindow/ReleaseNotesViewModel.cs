/*
 * Builds the web address of a localized release notes page for the running app version, and stores
 * a fixed release notes version in customer settings. The constructor picks a two-letter language
 * through GetLocalLanguage. It combines that language with the configured base address and the
 * assembly version into ReleaseNotesUri. SaveReleaseNotesVersion reads the settings through
 * Mutable and writes only when they exist and hold a different value.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class ReleaseNotesViewModel : ReactiveLiteObject
    {
        private readonly ILogger _logger;
        private readonly ILocalization _localization;
        private readonly Mutable<ICustomerSettings> _customerSettings;
        
        public ReleaseNotesViewModel([NotNull] Mutable<ICustomerSettings> customerSettings,
                                     [NotNull] IAppInfo appInfo,
                                     [NotNull] ILocalization localization,
                                     [NotNull] ILogger logger,
                                     [NotNull] IAppSettings appSettings)
        {
            if (customerSettings == null)
            {
                throw new ArgumentNullException("customerSettings", "[NullGuard] customerSettings is null.");
            }

            if (appInfo == null)
            {
                throw new ArgumentNullException("appInfo", "[NullGuard] appInfo is null.");
            }

            if (localization == null)
            {
                throw new ArgumentNullException("localization", "[NullGuard] localization is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            _customerSettings = customerSettings;

            _localization = localization;

            _logger = logger;

            // Runs after _localization and _logger are set, since GetLocalLanguage reads both.
            // Example: culture "de-DE" with "de" among the supported codes gives a path ending in
            // release_notes_de.html, followed by the version query.
            ReleaseNotesUri = new Uri($"{appSettings.ReleaseNotesUrl}/mac/releasenotes/release_notes_{GetLocalLanguage()}.html?currentAppVersion={appInfo.AssemblyVersion}");
        }

        public Uri ReleaseNotesUri { get; }

        public void SaveReleaseNotesVersion()
        {
            var customerSettings = _customerSettings.TryInvoke();

            if (customerSettings == null)
            {
                // When no settings are available, nothing is written.
                return;
            }

            if (customerSettings.ReleaseNotesVersion == 11)
            {
                return;
            }

            customerSettings.ReleaseNotesVersion = 11;
        }

        private string GetLocalLanguage()
        {
            string localLanguage = "en";

            try
            {
                // A culture shorter than two characters makes Substring throw; the exception is
                // caught below and the result stays "en".
                var localCode = _localization.AmazonCulture.Substring(0, 2);

                // Codes missing from the supported list also fall back to "en".
                if (Constants.ReleaseNotesLanuageCodes.Contains(localCode))
                {
                    localLanguage = localCode;
                }
            }
            catch (ArgumentOutOfRangeException outOfRange)
            {
                _logger.Warning(outOfRange, "Two Letter Code not available in AmazonCulture, defaulting to 'en'");
            }

            return localLanguage;
        }
    }
}
