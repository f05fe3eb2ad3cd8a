using Foundation;
using Newtonsoft.Json;
using System;
using System.Collections;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Wraps an NSError in an exception that exposes all of its error fields.
    /// </summary>
    public class AmazonNSErrorException : Exception
    {
        // Methods
        public AmazonNSErrorException(NSError error)
        {
            if (error is null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            Error = error;
        }

        // Properties
        public override string Message => Error.LocalizedDescription;

        /// <summary>
        /// The dictionary is the native error's UserInfo, so exception serializers and loggers that
        /// read Data see every error field.
        /// </summary>
        public override IDictionary Data => Error.UserInfo;

        public override string HelpLink => Error.HelpAnchor;

        public nint Code => Error.Code;

        public string Domain => Error.Domain;

        /// <summary>
        /// Only the flattened fields are serialized; the native NSError itself is excluded from
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public NSError Error { get; }
    }
}
