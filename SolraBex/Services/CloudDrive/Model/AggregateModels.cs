using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    //Aggregation actions are broadly classified as Category actions (which create aggregation buckets) and Group-by actions (which create groups within buckets)
    //Name - self explanatory java naming convention.
    //Value - Value to be sent to the server when this filter is specified.
    //Category - Category that specifies the way to bucketize the matching nodes.
    //Category: Location
    //Category: Time
    //Category: Things
    //Group By: Day
    //Group By: Month
    //Group By: Year
    public enum AggregationCategory
    {
        /// <summary>
        /// None is explicitly 0, so a default-initialized value sends "none".
        /// </summary>
        [QueryValue("none")]
        None = 0,

        /// <summary>
        /// It groups by location. The result per bucket will contain a distribution of location-associated things,
        /// sorted in a decentdingto their population within the bucket. Each result contains a distribution of locations, sorted descending. Max of 10 locations maintained.
        /// </summary>
        [QueryValue("location")]
        Location,

        /// <summary>
        /// Describes the way to aggregate based on the time:
        /// Each result will have a different array of dates, each group by resolution.
        /// Maximum groups per bucket are dependant, since grouping by day cuold result in a single bucket having a lot of groups(i.e. for narrow range queries).
        /// </summary>
        [QueryValue("time")]
        Time,

        /// <summary>
        /// Groups by image content, each result will include a ML-determined distribution of things that occur within.
        /// </summary>
        [QueryValue("things")]
        Things,
    }

    /// <summary>
    /// Member order matches SearchContext, and the query strings are the same.
    /// </summary>
    public enum AggregationContext
    {
        // Provides an aggregation context with personal content only.
        [QueryValue("customer")]
        Customer,

        // Provides an aggregation context with family content only (including personal content if not excluded by the query)
        [QueryValue("family")]
        Family
    }

    /// <summary>
    /// None is 0, so it is the default.
    /// </summary>
    public enum AggregationGroupBy
    {
        /// <summary>
        /// Has no QueryValue, unlike the other members, so it has no query string of its own.
        /// </summary>
        None = 0,

        [QueryValue("day")]
        Day,

        [QueryValue("month")]
        Month,

        [QueryValue("year")]
        Year,
    }
}
