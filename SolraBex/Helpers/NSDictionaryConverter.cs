/*
 * A Newtonsoft.Json converter that writes an NSDictionary as a flat JSON object, using the
 * ToString text of each key and each value. Reading JSON is not supported. An exception raised
 * while writing one entry is caught and written as its own property, so the rest of the object is
 * still emitted.
 */
using System;
using Foundation;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Helpers
{
    ///<summary>
    /// Serialize NSDictionary to Json
    ///</summary>
    ///
    public class NSDictionaryConverter : JsonConverter
    {
        /// <summary>
        /// The type must be exactly NSDictionary; a subclass type does not pass this equality
        /// check.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            if (objectType == null) {
                throw new ArgumentNullException(nameof(objectType));
            }

            return objectType == typeof(NSDictionary);
        }
 
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null) {
                throw new ArgumentNullException(nameof(reader));
            }
            
            if (objectType == null) {
                throw new ArgumentNullException(nameof(objectType));
            }

            if (existingValue == null) {
                throw new ArgumentNullException(nameof(existingValue));
            }
            
            if (serializer == null) {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Once the arguments are checked, this always throws, so JSON cannot be read back into
            // an NSDictionary.
            throw new NotSupportedException();
        }
 
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null) {
                throw new ArgumentNullException(nameof(writer));
            }
            
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            }
            
            if (serializer == null) {
                throw new ArgumentNullException(nameof(serializer));
            }
            
            // A value that is not an NSDictionary produces no output at all.
            var source = value as NSDictionary;
            if (source == null)
            {
                return;
            }

            writer.WriteStartObject();
            foreach (NSObject key in source.Keys)
            {
                try
                {
                    NSObject nsValue = source[key];
                    // The true argument tells the writer to escape the key text.
                    writer.WritePropertyName(key.ToString()!, true);
                    WriteValueNSObjectToObject(writer, nsValue);
                }
                catch (Exception ex)
                {
                    // The failing entry becomes a property named after the exception type, holding
                    // its message. For example, an InvalidCastException gives "Exception
                    // InvalidCastException". Two failures of the same type produce the same
                    // property name twice.
                    writer.WritePropertyName("Exception " + ex.GetType().Name);
                    writer.WriteValue(ex.Message);
                }
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Nested values are not expanded: an array or an inner dictionary is written as its
        /// ToString text.
        /// </summary>
        private void WriteValueNSObjectToObject(JsonWriter writer, NSObject obj)
        {
            if (obj == null)
            {
                writer.WriteNull();
            }

            var value = obj.ToString();
            writer.WriteValue(value);
        }
    }
}
