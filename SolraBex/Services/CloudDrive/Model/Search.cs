using Newtonsoft.Json;
using Amazon.CloudDrive.Database;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Newtonsoft.Json.Converters;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    /// <summary>
    /// Same values as AggregationContext.
    /// </summary>
    public enum SearchContext
    {
        /// <summary>
        /// Provides a search context with personal content only.
        /// </summary>
        [QueryValue("customer")]
        Customer,

        /// <summary>
        /// Provides a search context with family content only (including personal content if not excluded by the query).
        /// </summary>
        [QueryValue("family")]
        Family
    }

    /// <summary>
    /// Query strings are upper case, unlike the other QueryValue enums.
    /// </summary>
    public enum SortOrder
    {
        [QueryValue("ASC")]
        Ascending,

        [QueryValue("DESC")]
        Descending
    }
}
