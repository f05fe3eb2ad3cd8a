/*
 * Turns JSON for a ThisDayNotification back into a notification for Json.NET, reading the day data
 * either from a nested thisDayInfo object or from the same fields at the top level. ReadJson
 * returns null for a JSON null token. Otherwise it loads the whole object, builds a ThisDayInfo
 * from whichever layout is present, and constructs the notification from it with the id and
 * expiration, then sets IsNew from the JSON. Writing is not supported: CanWrite is false and
 * WriteJson throws after its argument checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.ThisDay
{
    /// <summary>
    /// Read-only converter that also accepts an older flat layout without a thisDayInfo object.
    /// </summary>
    public sealed class ThisDayNotificationJsonConverter : JsonConverter
    {
        /// <summary>
        /// With false here, Json.NET writes a ThisDayNotification with its default logic and never
        /// calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanRead => true;
        
        /// <summary>
        /// The type must equal ThisDayNotification exactly, so a subclass is not matched by this
        /// converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException(nameof(objectType));
            }

            return objectType == typeof(ThisDayNotification);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            throw new NotSupportedException();
        }

        [SuppressMessage("ReSharper", "Mvp.TemplateClassNotFound")]
        [CanBeNull]
        public override object ReadJson(JsonReader reader, Type objectType, [CanBeNull] object existingValue,
            JsonSerializer serializer)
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

            // This check runs before JObject.Load, which throws when the current token is not an
            // object.
            if (reader.TokenType == JsonToken.Null) return null;

            // Load JObject from stream
            var jObject = JObject.Load(reader);

            ThisDayInfo thisDayInfo = null;
            // The nested thisDayInfo object is preferred. Without it, every flat field must be
            // present or ToObject fails on null.
            var thisDayData = jObject["thisDayInfo"];
            if (thisDayData != null)
            {
                thisDayInfo = thisDayData.ToObject<ThisDayInfo>();
            }
            else
            {
                // In the flat layout, top-level day, month, startYear, endYear and photoMetadatas
                // are passed in that order as the five ThisDayInfo constructor arguments, for
                // example day 3 and month 5 with years 2010 to 2015.
                var day = jObject["day"].ToObject<int>();
                var month = jObject["month"].ToObject<int>();
                var startYear = jObject["startYear"].ToObject<int>();
                var endYear = jObject["endYear"].ToObject<int>();
                var photoMetadatas = jObject["photoMetadatas"].ToObject<List<PhotoNodeMetadata>>();
                thisDayInfo = new ThisDayInfo(day, month, startYear, endYear, photoMetadatas);
            }

            // id, expiration and isNew are required in both layouts. A missing key gives a null
            // token, and calling ToObject on it fails.
            var id = jObject["id"].ToObject<string>();
            var expiration = jObject["expiration"].ToObject<DateTimeOffset>();
            // As with stories, the saved unread state is restored here, which overrides the
            // constructor default of true.
            var isNew = jObject["isNew"].ToObject<bool>();
            return new ThisDayNotification(thisDayInfo, expiration, id)
            {
                IsNew = isNew
            };
        }
    }
}
