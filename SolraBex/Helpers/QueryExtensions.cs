using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    ///     Class for query extensions.
    /// </summary>
    public static class QueryExtensions
    {
        /// <summary>
        /// This list is built once per type load, and the parameter names are URL-encoded in
        /// advance, so ToUrlEncodedQuery(UploadRequest) encodes only the values.
        /// </summary>
        private static readonly List<(string PropertyName, PropertyInfo Property)> _uploadRequestQueryProperties =
            typeof(UploadRequest).GetProperties()
                .Where(p => Attribute.IsDefined(p, typeof(QueryParameterAttribute)))
                .Select(p =>
                {
                    var name = WebUtility.UrlEncode(p.GetCustomAttribute<QueryParameterAttribute>()
                        .PropertyName);
                    return (name, p);
                }).ToList();

        /// <summary>
        ///     Converts a <see cref="NameValueCollection" /> to a query <see cref="string" />.
        /// </summary>
        /// <param name="nvc">NVC to convert to string.</param>
        /// <returns>Query string.</returns>
        public static string ToQueryString(this NameValueCollection nvc)
        {
            if (nvc == null)
            {
                throw new ArgumentNullException(nameof(nvc));
            }

            // Neither keys nor values are encoded here, and a key with several values gives one
            // pair per value.
            IEnumerable<string> pairs = nvc.AllKeys.SelectMany(
                key => nvc.GetValues(key),
                (key, value) => key + "=" + value);
            // The leading "?" is always added, even when the collection is empty.
            return "?" + String.Join("&", pairs);
        }

        /// <summary>
        ///     Converts a <see cref="NameValueCollection" /> to a url query <see cref="string" />.
        /// </summary>
        /// <param name="nvc">NVC to convert to string.</param>
        /// <returns>Query string.</returns>
        public static string ToUrlEncodedQuery(this NameValueCollection nvc)
        {
            if (nvc == null)
            {
                throw new ArgumentNullException(nameof(nvc));
            }

            IEnumerable<string> pairs = nvc.AllKeys.SelectMany(
                key => nvc.GetValues(key),
                (key, value) => WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(value));
            // Unlike ToQueryString, this adds no leading "?".
            return string.Join("&", pairs);
        }

        public static string ToUrlEncodedQuery(this UploadRequest metadata)
        {
            StringBuilder query = new StringBuilder("?");
            foreach ((string name, PropertyInfo property) in _uploadRequestQueryProperties)
            {
                var value = property.GetValue(metadata, null);
                if (value == null)
                {
                    continue;
                }

                query.Append(name + "=" + WebUtility.UrlEncode(value.ToString()) + "&");
            }
            // This drops the trailing "&" or, when every value is null, the lone "?", which leaves
            // an empty string.
            return query.ToString(0, query.Length - 1);
        }

        /// <summary>
        ///     Returns a query string with for the passed in object.
        /// </summary>
        /// <typeparam name="T">Type of object being turned into query parameters.</typeparam>
        /// <param name="request">Object being turned into query parameters.</param>
        /// <returns>String of query parameters for the object.</returns>
        public static string ToUrlEncodedQuery<T>(this T request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Properties whose value is null are left out, and each value is written with
            // ToString, so the current culture shapes the numbers.
            NameValueCollection queryParams = typeof(T)
                .GetProperties()
                .Where(p => Attribute.IsDefined(p, typeof(QueryParameterAttribute)))
                .Aggregate(new NameValueCollection(), (collection, property) =>
                {
                    string key = property.GetCustomAttribute<QueryParameterAttribute>().PropertyName;
                    object value = property.GetValue(request, null);

                    if (value != null)
                    {
                        collection.Add(key, value.ToString());
                    }

                    return collection;
                });
            return queryParams.ToUrlEncodedQuery();
        }
    }
}
