// Stand-in for Xamarin.Mac's ObjCRuntime namespace (no Objective-C runtime on Linux): selectors resolve to
// [Export]ed .NET members by reflection.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
    public class Selector : IEquatable<Selector>
    {
        public Selector(string name) { Name = name; }
        public string Name { get; }
        public bool Equals(Selector other) => other != null && other.Name == Name;
        public override bool Equals(object obj) => Equals(obj as Selector);
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        public override string ToString() => Name;
    }

    public class Class
    {
        public Class(Type type)
        {
            Type = type;
            RegisterAttribute reg = type.GetCustomAttribute<RegisterAttribute>(false);
            Name = string.IsNullOrEmpty(reg?.Name) ? type.Name : reg.Name;
        }

        public Class(string name) { Name = name; }
        public Type Type { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NullAllowedAttribute : Attribute
    {
    }

    public static class Runtime
    {
        // Only objects of the stand-in have handles (native ones are unknown here).
        public static T GetNSObject<T>(IntPtr ptr) where T : NSObject => NSObjectRegistry.Lookup(ptr) as T;
    }

    public static class Dlfcn
    {
        [ThreadStatic] static string lastError;

        public static IntPtr dlopen(string path, int mode)
        {
            if (NativeLibrary.TryLoad(NativeStandIn.MapLibrary(path) ?? path, out IntPtr handle))
            {
                return handle;
            }

            lastError = path + ": cannot open shared object file";
            return IntPtr.Zero;
        }

        public static string dlerror()
        {
            string e = lastError;
            lastError = null;
            return e;
        }

        public static IntPtr dlsym(IntPtr handle, string symbol) =>
            NativeLibrary.TryGetExport(handle, symbol, out IntPtr p) ? p : IntPtr.Zero;

        // The value stored at the symbol's address (as for a global constant pointer).
        public static IntPtr GetIntPtr(IntPtr handle, string symbol)
        {
            IntPtr p = dlsym(handle, symbol);
            return p == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(p);
        }
    }

    // Finds and calls a target's method whose [Export] name matches a selector (target/action, timers,
    // Apple event handlers, distributed notifications).
    internal static class SelectorDispatch
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static MethodInfo Find(Type type, string selector)
        {
            if (type == null || selector == null)
            {
                return null;
            }

            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(All | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.GetCustomAttribute<ExportAttribute>()?.Selector == selector);
                if (m != null)
                {
                    return m;
                }
            }

            // An unexported method named like the selector's first part (e.g. "copy:" -> Copy).
            string plain = selector.Split(':')[0];
            return type.GetMethods(All).FirstOrDefault(x => string.Equals(x.Name, plain, StringComparison.OrdinalIgnoreCase)
                && x.GetParameters().Length == selector.Count(c => c == ':'));
        }

        public static PropertyInfo FindProperty(Type type, string key)
        {
            PropertyInfo[] props = type.GetProperties(All);
            return props.FirstOrDefault(p => p.GetCustomAttribute<ExportAttribute>()?.Selector == key)
                ?? props.FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
        }

        // A method for the selector, or for a selector without arguments a property getter.
        public static bool CanInvoke(object target, Selector sel) =>
            target != null && sel?.Name != null && (Find(target.GetType(), sel.Name) != null || Getter(target.GetType(), sel.Name) != null);

        static PropertyInfo Getter(Type type, string selector) =>
            selector.Contains(':') ? null : FindProperty(type, selector) is PropertyInfo p && p.CanRead && p.GetIndexParameters().Length == 0 ? p : null;

        // Calls the matching method (or getter); returns its result, or null when there is none.
        public static object Invoke(object target, Selector sel, params object[] args)
        {
            MethodInfo m = Find(target?.GetType(), sel?.Name);
            if (m == null)
            {
                return sel?.Name != null && target != null ? Getter(target.GetType(), sel.Name)?.GetValue(target) : null;
            }

            ParameterInfo[] ps = m.GetParameters();
            object[] call = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                call[i] = Convert(args != null && i < args.Length ? args[i] : null, ps[i].ParameterType);
            }

            try
            {
                return m.Invoke(target, call);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static object Convert(object value, Type to)
        {
            if (value == null || to.IsInstanceOfType(value))
            {
                return value ?? (to.IsValueType ? Activator.CreateInstance(to) : null);
            }

            switch (value)
            {
                case NSString s when to == typeof(string): return s.ToString();
                case NSNumber n when to == typeof(bool): return n.BoolValue;
                case NSNumber n when to.IsPrimitive: return System.Convert.ChangeType(n.DoubleValue, to);
                case NSDate d when to == typeof(DateTime): return (DateTime)d;
            }

            return to.IsValueType ? Activator.CreateInstance(to) : null;
        }
    }
}
