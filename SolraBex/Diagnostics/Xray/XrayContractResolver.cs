/*
 * Camel-cases property names for report serialization and leaves out every property declared by
 * NSObject itself, so serialized native-backed objects carry only their own members.
 */
using System.Reflection;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    public class XrayContractResolver : CamelCasePropertyNamesContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            //NSObject expects serializer to handle Ref loop for each CLR objects.
            if (property.DeclaringType.IsEquivalentTo(typeof(NSObject)))
            {
                // Setting both flags keeps the property out of both writing and reading.
                property.ShouldSerialize = i => false;
                property.Ignored = true;
            }
            return property;
        }
    }
}
