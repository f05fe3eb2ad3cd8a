// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    /// <summary>
    /// Managed List, Dictionary and SortedSet fields hold the elements of these Foundation
    /// collections, and each mutable subclass edits the protected field that its base class reads.
    /// Unlike Foundation, where an NSDictionary cannot change once made, the plain NSDictionary
    /// here can still be written through its indexers and its IDictionary and ICollection members.
    /// </summary>
    public class NSDictionary : NSObject, IDictionary<NSObject, NSObject>, IDictionary
    {
        protected readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

        public NSDictionary() { }
        public NSDictionary(NSObject key, NSObject value) { items[key] = value; }
        public NSDictionary(NSDictionary other) { if (other != null) foreach (var kv in other.items) items[kv.Key] = kv.Value; }

        public NSDictionary(NSObject[] keys, NSObject[] values)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                items[keys[i]] = values[i];
            }
        }

        public nuint Count => (nuint)items.Count;
        public NSObject[] Keys => items.Keys.ToArray();
        public NSObject[] Values => items.Values.ToArray();

        public virtual NSObject ObjectForKey(NSObject key) => key != null && items.TryGetValue(key, out var v) ? v : null;
        public override NSObject ValueForKey(NSString key) => ObjectForKey(key);
        public bool ContainsKey(NSObject key) => key != null && items.ContainsKey(key);
        public bool TryGetValue(NSObject key, out NSObject value) { value = ObjectForKey(key); return value != null; }

        public virtual NSObject this[NSObject key]
        {
            get => ObjectForKey(key);
            // Xamarin's NSDictionary throws NotSupportedException from this setter and leaves
            // storing to NSMutableDictionary, but this stub stores on any dictionary.
            set => items[key] = value;
        }

        public NSObject this[NSString key]
        {
            get => ObjectForKey(key);
            set => this[(NSObject)key] = value;
        }

        public NSObject this[string key]
        {
            get => ObjectForKey(new NSString(key));
            set => this[(NSObject)new NSString(key)] = value;
        }

        ICollection<NSObject> IDictionary<NSObject, NSObject>.Keys => items.Keys;
        ICollection<NSObject> IDictionary<NSObject, NSObject>.Values => items.Values;
        int ICollection<KeyValuePair<NSObject, NSObject>>.Count => items.Count;
        bool ICollection<KeyValuePair<NSObject, NSObject>>.IsReadOnly => !(this is NSMutableDictionary);
        void IDictionary<NSObject, NSObject>.Add(NSObject key, NSObject value) => items.Add(key, value);
        bool IDictionary<NSObject, NSObject>.Remove(NSObject key) => items.Remove(key);
        void ICollection<KeyValuePair<NSObject, NSObject>>.Add(KeyValuePair<NSObject, NSObject> item) => items.Add(item.Key, item.Value);
        void ICollection<KeyValuePair<NSObject, NSObject>>.Clear() => items.Clear();
        bool ICollection<KeyValuePair<NSObject, NSObject>>.Contains(KeyValuePair<NSObject, NSObject> item) => items.Contains(item);
        void ICollection<KeyValuePair<NSObject, NSObject>>.CopyTo(KeyValuePair<NSObject, NSObject>[] array, int index) => ((ICollection<KeyValuePair<NSObject, NSObject>>)items).CopyTo(array, index);
        bool ICollection<KeyValuePair<NSObject, NSObject>>.Remove(KeyValuePair<NSObject, NSObject> item) => items.Remove(item.Key);
        public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Non-generic view (e.g. Exception.Data).
        object IDictionary.this[object key]
        {
            get => ObjectForKey(FromObject(key));
            set => items[FromObject(key)] = FromObject(value);
        }

        ICollection IDictionary.Keys => items.Keys;
        ICollection IDictionary.Values => items.Values;
        bool IDictionary.IsReadOnly => !(this is NSMutableDictionary);
        bool IDictionary.IsFixedSize => false;
        int ICollection.Count => items.Count;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => items;
        void IDictionary.Add(object key, object value) => items.Add(FromObject(key), FromObject(value));
        void IDictionary.Clear() => items.Clear();
        bool IDictionary.Contains(object key) => ContainsKey(FromObject(key));
        void IDictionary.Remove(object key) => items.Remove(FromObject(key));
        IDictionaryEnumerator IDictionary.GetEnumerator() => ((IDictionary)items).GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
    }

    public class NSMutableDictionary : NSDictionary
    {
        public NSMutableDictionary() { }
        public NSMutableDictionary(NSDictionary other) : base(other) { }

        public void Add(NSObject key, NSObject value) => items[key] = value;
        public bool Remove(NSObject key) => key != null && items.Remove(key);
        public void Clear() => items.Clear();
        public override void SetValueForKey(NSObject value, NSString key) => items[key] = value;
    }

    public class NSArray : NSObject, IEnumerable<NSObject>
    {
        protected readonly List<NSObject> items = new List<NSObject>();

        public NSArray() { }
        protected NSArray(IEnumerable<NSObject> objects) { items.AddRange(objects); }

        public nuint Count => (nuint)items.Count;
        public IntPtr ValueAt(nuint idx) => items[(int)idx]?.Handle ?? IntPtr.Zero;
        public IEnumerator<NSObject> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSMutableArray : NSArray
    {
        public NSMutableArray() { }

        /// <summary>
        /// A null element is simply stored here, whereas Foundation's addObject: raises an
        /// invalid-argument exception when given nil.
        /// </summary>
        public void Add(NSObject obj) => items.Add(obj);
        public void AddObjects(params NSObject[] objs) => items.AddRange(objs);
        public void Insert(NSObject obj, nint index) => items.Insert((int)index, obj);
        public void RemoveObject(nint index) => items.RemoveAt((int)index);

        public void InsertObjects(NSObject[] objects, NSIndexSet atIndexes)
        {
            int i = 0;
            foreach (nuint idx in atIndexes)
            {
                items.Insert((int)idx, objects[i++]);
            }
        }
    }

    public class NSSet : NSObject, IEnumerable<NSObject>
    {
        protected readonly List<NSObject> items = new List<NSObject>();

        public NSSet() { }
        public NSSet(params NSObject[] objs) { foreach (var o in objs) AddItem(o); }

        public nuint Count => (nuint)items.Count;
        public NSObject AnyObject => items.FirstOrDefault();
        public NSObject[] ToArray() => items.ToArray();
        public T[] ToArray<T>() where T : NSObject => items.OfType<T>().ToArray();

        /// <summary>
        /// A null object is skipped and reported as not added, where Foundation's addObject: raises
        /// an invalid-argument exception on nil.
        /// </summary>
        protected bool AddItem(NSObject o)
        {
            if (o == null || items.Contains(o))
            {
                return false;
            }

            items.Add(o);
            return true;
        }

        public IEnumerator<NSObject> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSSet<T> : NSSet, IEnumerable<T> where T : NSObject
    {
        public NSSet() { }
        public NSSet(params T[] objs) : base(objs) { }

        public new T[] ToArray() => ToArray<T>();
        public new IEnumerator<T> GetEnumerator() => items.Cast<T>().ToList().GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    }

    public class NSMutableSet : NSSet
    {
        public NSMutableSet() { }
        public NSMutableSet(params NSObject[] objs) : base(objs) { }

        public void Add(NSObject obj) => AddItem(obj);
        public void Remove(NSObject obj) => items.Remove(obj);
        public void RemoveAll() => items.Clear();
    }

    public class NSMutableSet<T> : NSMutableSet, IEnumerable<T> where T : NSObject
    {
        public NSMutableSet() { }
        public NSMutableSet(params T[] objs) : base(objs) { }

        public void Add(T obj) => AddItem(obj);
        public void Remove(T obj) => items.Remove(obj);
        public new T[] ToArray() => ToArray<T>();
        public new IEnumerator<T> GetEnumerator() => items.Cast<T>().ToList().GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    }

    public struct NSRange : IEquatable<NSRange>
    {
        public static readonly nint NotFound = nint.MaxValue;
        public nint Location;
        public nint Length;

        public NSRange(nint start, nint len)
        {
            Location = start;
            Length = len;
        }

        public bool Equals(NSRange other) => Location == other.Location && Length == other.Length;
        public override bool Equals(object obj) => obj is NSRange r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(Location, Length);
        public override string ToString() => $"[Location={Location}, Length={Length}]";
    }

    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        protected readonly SortedSet<nuint> indexes = new SortedSet<nuint>();

        public NSIndexSet() { }

        public static NSIndexSet FromNSRange(NSRange range)
        {
            var set = new NSIndexSet();
            for (nint i = 0; i < range.Length; i++)
            {
                set.indexes.Add((nuint)(range.Location + i));
            }

            return set;
        }

        public nuint Count => (nuint)indexes.Count;
        public nuint[] ToArray() => indexes.ToArray();
        public IEnumerator<nuint> GetEnumerator() => indexes.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSIndexPath : NSObject
    {
        readonly nint[] path;

        public NSIndexPath() { path = new nint[0]; }
        NSIndexPath(nint[] path) { this.path = path; }

        public static NSIndexPath FromItemSection(nint item, nint section) => new NSIndexPath(new[] { section, item });

        public nint Item => path.Length > 1 ? path[1] : 0;
        public nint Section => path.Length > 0 ? path[0] : 0;

        public override bool IsEqual(NSObject other) => other is NSIndexPath p && p.path.SequenceEqual(path);
        public override int GetHashCode() => path.Aggregate(17, (h, i) => h * 31 + i.GetHashCode());
        public override string ToString() => "{" + string.Join(", ", path) + "}";
    }
}
