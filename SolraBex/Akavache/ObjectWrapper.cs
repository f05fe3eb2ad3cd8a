/*
 * Generic holder that exposes one settable Value of type T through IObjectWrapper.
 */
using Splat;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Akavache
{
    internal class ObjectWrapper<T> : IObjectWrapper
    {
        public T Value { get; set; }
    }
}
