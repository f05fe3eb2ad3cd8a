// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): NSObject and its lifecycle.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using AppKit;
using ObjCRuntime;

namespace Foundation
{
    public class NSObjectFlag
    {
        public static readonly NSObjectFlag Empty = null;
    }

    public class NSObject : IDisposable, IEquatable<NSObject>
    {
        static long lastHandle;
        IntPtr handle;

        public NSObject() { }
        public NSObject(IntPtr handle) { this.handle = handle; }
        /// <summary>
        /// The coder is ignored here, whereas Xamarin.Mac initializes the object from it through
        /// initWithCoder.
        /// </summary>
        public NSObject(NSCoder coder) : this() { }
        protected NSObject(NSObjectFlag x) : this() { }

        ~NSObject()
        {
            Dispose(false);
            ReleaseHandle();
        }

        // Handles are made on first use and map back to the object (NSString handles are readable by the
        // native stand-in).
        public IntPtr Handle
        {
            get
            {
                if (handle == IntPtr.Zero)
                {
                    handle = CreateHandle();
                    NSObjectRegistry.Add(handle, this);
                }

                return handle;
            }
            set { handle = value; }
        }

        /// <summary>
        /// Handles are counter-based values that point at no native object, unlike Xamarin.Mac,
        /// where the handle is the native Objective-C object.
        /// </summary>
        internal virtual IntPtr CreateHandle() => (IntPtr)(Interlocked.Increment(ref lastHandle) * 16 + 8);
        internal virtual void FreeHandle(IntPtr h) { }

        void ReleaseHandle()
        {
            IntPtr h = Interlocked.Exchange(ref handle, IntPtr.Zero);
            if (h != IntPtr.Zero && NSObjectRegistry.Remove(h, this))
            {
                FreeHandle(h);
            }
        }
        public virtual Class Class => new Class(GetType());
        public virtual string Description => ToString();
        public override string ToString() => GetType().FullName;

        public void Dispose()
        {
            Dispose(true);
            ReleaseHandle();
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing) { }

        public virtual void AwakeFromNib() { }

        public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action);
        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
        public virtual bool RespondsToSelector(Selector sel) => SelectorDispatch.CanInvoke(this, sel);
        public NSObject PerformSelector(Selector sel) => FromObject(SelectorDispatch.Invoke(this, sel));

        // Key-value coding over [Export]ed properties (or same-named .NET properties).
        public virtual NSObject ValueForKey(NSString key)
        {
            PropertyInfo p = SelectorDispatch.FindProperty(GetType(), key);
            return p == null ? null : FromObject(p.GetValue(this));
        }

        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            PropertyInfo p = SelectorDispatch.FindProperty(GetType(), key);
            if (p != null && p.CanWrite)
            {
                p.SetValue(this, SelectorDispatch.Convert(value, p.PropertyType));
            }
        }

        /// <summary>
        /// Both change notifications do nothing here, so no key-value observers are notified,
        /// unlike Foundation.
        /// </summary>
        public virtual void WillChangeValue(string forKey) { }
        public virtual void DidChangeValue(string forKey) { }

        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null: return null;
                case NSObject o: return o;
                case string s: return new NSString(s);
                case bool b: return NSNumber.FromBoolean(b);
                case DateTime d: return (NSDate)d;
                case byte[] bytes: return NSData.FromArray(bytes);
                case nfloat f: return NSNumber.FromNFloat(f);
                case IConvertible c when c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal:
                    return new NSNumber(c.ToDouble(null)) { Boxed = c };
                default: return null;
            }
        }

        public override bool Equals(object obj) => obj is NSObject o && IsEqual(o);
        public virtual bool IsEqual(NSObject other) => ReferenceEquals(this, other);
        public bool Equals(NSObject other) => Equals((object)other);
        public override int GetHashCode() => base.GetHashCode();
    }

    internal static class NSObjectRegistry
    {
        static readonly Dictionary<IntPtr, WeakReference<NSObject>> map = new Dictionary<IntPtr, WeakReference<NSObject>>();

        public static void Add(IntPtr h, NSObject o)
        {
            lock (map)
            {
                map[h] = new WeakReference<NSObject>(o);
            }
        }

        public static bool Remove(IntPtr h, NSObject o)
        {
            lock (map)
            {
                if (map.TryGetValue(h, out var w) && (!w.TryGetTarget(out var t) || t == o))
                {
                    map.Remove(h);
                    return true;
                }

                return false;
            }
        }

        public static NSObject Lookup(IntPtr h)
        {
            lock (map)
            {
                return map.TryGetValue(h, out var w) && w.TryGetTarget(out var o) ? o : null;
            }
        }
    }

    public class NSCoder : NSObject
    {
    }

    public class NSAutoreleasePool : NSObject
    {
    }
}
