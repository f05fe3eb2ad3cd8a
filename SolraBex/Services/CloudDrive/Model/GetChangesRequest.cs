/*
 * Parameters for a changes request, extending CloudDriveRequest; maxNodes and chunkSize are
 * nullable so they can stay unset, while includePurged and limit are carried as strings.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using Infrastructure.Json;
    using Newtonsoft.Json;

    #endregion

    [ExcludeFromCodeCoverage]
    public class GetChangesRequest : CloudDriveRequest
    {
        public string checkpoint { get; set; }

        public string includePurged { get; set; }

        public int? maxNodes { get; set; }

        public int? chunkSize { get; set; }

        public string limit { get; set; }
    }
}
