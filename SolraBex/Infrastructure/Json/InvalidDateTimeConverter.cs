/*
 * Reads and writes nullable DateTimeOffset values for Json.NET through the ISO converter, using
 * one fixed millisecond format with a literal Z. A timestamp that fails to parse with a
 * FormatException becomes null instead of stopping deserialization of the enclosing object.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Amazon.CloudDrive.Infrastructure.Json
{
    public class InvalidDateTimeConverter : IsoDateTimeConverter
    {
        public InvalidDateTimeConverter()
        {
            // The base converter uses this pattern for both writing and parsing, so incoming text
            // must have exactly three fraction digits and the trailing Z.
            DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
        }

        [CanBeNull]
        public override object ReadJson([NotNull] JsonReader reader, [NotNull] Type objectType,
            [CanBeNull] object existingValue, [NotNull] JsonSerializer serializer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            if (objectType == null)
            {
                throw new ArgumentNullException(nameof(objectType));
            }

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Only the nullable type is accepted, so returning null for a bad value is always a
            // legal result.
            if (objectType != typeof(DateTimeOffset?))
            {
                throw new NotSupportedException($"{objectType} is not supported by the {GetType().Name}.");
            }

            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (FormatException)
            {
                // A malformed timestamp leaves the property null.
                return null;
            }
        }
    }
}
