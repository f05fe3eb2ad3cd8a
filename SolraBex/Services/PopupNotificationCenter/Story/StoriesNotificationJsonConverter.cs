/*
 * Reads a StoriesNotification from a JSON object with storyInfos, expiration, id and an optional
 * isNew property; writing is switched off. Instead of throwing, it returns null for a JSON null
 * token, a missing storyInfos property or an empty story array, so callers must accept a null
 * result. Property names must match exactly as written.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Amazon.CloudDrive.Services.Photos.Model;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Services.PopupNotificationCenter.Story
{
    public sealed class StoriesNotificationJsonConverter : JsonConverter
    {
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

            // A JSON null is consumed as a single token and yields null without building any
            // object.
            if (reader.TokenType == JsonToken.Null) return null;

            // Load JObject from stream
            var jObject = JObject.Load(reader);

            var storiesData = jObject["storyInfos"];
            if (storiesData == null)
            {
                return null;
            }

            // An empty array yields no notification at all rather than one without stories: []
            // returns null here.
            var storyInfos = storiesData.ToObject<StoryInfo[]>();
            if (storyInfos == null || !storyInfos.Any())
            {
                return null;
            }

            // Expiration is read as a non-nullable DateTimeOffset, so the result always has one.
            // Because StoriesNotification cannot auto-elapse, this still starts no timer.
            var expiration = jObject["expiration"].ToObject<DateTimeOffset>();
            // A JSON null id becomes a null string, for which the base constructor assigns a fresh
            // Guid; any other text must parse as a Guid.
            var id = jObject["id"].ToObject<string>();
            // isNew is optional. When it is missing, the constructor default of IsNew true is kept.
            var notification = new StoriesNotification(storyInfos, expiration, id);
            var isNew = jObject["isNew"];
            if (isNew != null && isNew.Type != JTokenType.Null)
            {
                notification.IsNew = isNew.ToObject<bool>();
            }

            return notification;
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

            // Normal serialization never reaches this throw, because CanWrite is false and
            // Json.NET then writes the object with its default serialization.
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException(nameof(objectType));
            }

            // Matches the exact type only, so subclasses of StoriesNotification are not claimed.
            return objectType == typeof(StoriesNotification);
        }

        public override bool CanWrite => false;

        public override bool CanRead => true;
    }
}
