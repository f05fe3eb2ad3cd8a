/*
 * Plain data holder pairing a benefit string with the DateTimeOffset at which it expires, with no
 * logic of its own.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class Benefit
    {
        public System.DateTimeOffset expiration { get; set; }

        public string benefit { get; set; }
    }
}
