/*
 * Converts DateTimeOffset values to and from Unix epoch seconds for Newtonsoft.Json. Reading
 * accepts integer or floating-point JSON numbers and adds them as seconds to UnixEpoch, giving a
 * zero-offset result. Writing emits the distance from that epoch as a double, so fractional
 * seconds survive a round trip.
 */
using System;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Helpers
{
    public class UnixDateTimeConverter : JsonConverter
    {
        public static readonly DateTimeOffset UnixEpoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, 0, TimeSpan.Zero);

        public override bool CanConvert(Type objectType)
        {
            if (objectType == null) throw new ArgumentNullException(nameof(objectType));
            // Only DateTimeOffset matches, so DateTime members are not converted here.
            return objectType == typeof(DateTimeOffset);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            if (objectType == null) throw new ArgumentNullException(nameof(objectType));
            if (serializer == null) throw new ArgumentNullException(nameof(serializer));

            if (reader.TokenType == JsonToken.Float)
            {
                return ToDateTimeOffset((double)reader.Value);
            }
            if (reader.TokenType == JsonToken.Integer)
            {
                // The long is widened to double, so 86400 reads as one day after the epoch.
                return ToDateTimeOffset((long)reader.Value);
            }

            // Null, string, date and other tokens throw here, and the message names the value's
            // type, or the token type when the value is null.
            throw new JsonSerializationException("Unexpected value type '" + (reader.Value?.GetType().Name ?? reader.TokenType.ToString()) + "' encountered when converting date.");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (serializer == null) throw new ArgumentNullException(nameof(serializer));

            if (!(value is DateTimeOffset))
            {
                throw new JsonSerializationException("Unexpected value when converting date. Expected a value of type 'DateTimeOffset'.");
            }

            // The result depends only on the instant, not the offset. For example, 1.5 seconds
            // past the epoch in any offset writes 1.5.
            writer.WriteValue(ToEpochSeconds((DateTimeOffset)value));
        }

        public static DateTimeOffset ToDateTimeOffset(double epochSeconds)
        {
            // Values too large for TimeSpan or DateTimeOffset throw instead of returning a date.
            return UnixEpoch + TimeSpan.FromSeconds(epochSeconds);
        }

        public static double ToEpochSeconds(DateTimeOffset dateTime)
        {
            return (dateTime - UnixEpoch).TotalSeconds;
        }
    }
}
