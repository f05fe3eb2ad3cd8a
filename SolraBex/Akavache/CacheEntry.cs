/*
 * Holds one cached item: a type name, raw bytes, a creation time and an optional expiry, set in
 * the constructor and changeable only by subclasses.
 */
using System;
using System.Reactive;

namespace Akavache
{
    public class CacheEntry
    {
        public CacheEntry(
            string typeName,
            byte[] value,
            DateTimeOffset createdAt,
            DateTimeOffset? expiresAt)
        {
            // A null type name or value throws, while a null expiry is accepted.
            TypeName = typeName ?? throw new ArgumentNullException(nameof(typeName));
            Value = value ?? throw new ArgumentNullException(nameof(value));
            CreatedAt = createdAt;
            ExpiresAt = expiresAt;
        }

        public DateTimeOffset CreatedAt { get; protected set; }
        public DateTimeOffset? ExpiresAt { get; protected set; }
        public string TypeName { get; protected set; }
        public byte[] Value { get; protected set; }
    }
}
