/*
 * Carries terms-of-use and status strings; UsedImplicitly marks both as set implicitly, such as by
 * reflection, rather than left unused.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using JetBrains.Annotations;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class GetAccountInfoResponse
    {
        [UsedImplicitly]
        public string TermsOfUse { get; set; }

        [UsedImplicitly]
        public string Status { get; set; }
    }
}
