// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): view controllers,
// storyboards and nib loading. There are no nib or storyboard files: a "nib" is the project class
// registered ([Register]) under a name, with each [Outlet] property filled with a new instance of its type.
// What a storyboard would say can be set by a run: NSStoryboard.InitialControllers / Scenes (and
// NSTableView.NibViews for the cell views a table's nib provides, NibLoader.OutletSetup for what a nib sets on an outlet).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSViewController : NSResponder
    {
        NSView view;
        bool loading;

        public NSViewController() { }
        public NSViewController(IntPtr handle) : base(handle) { FromNib = true; }
        public NSViewController(NSCoder coder) : base(coder) { FromNib = true; }
        protected NSViewController(NSObjectFlag t) : base(t) { }

        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull)
        {
            NibName = nibNameOrNull;
            NibBundle = nibBundleOrNull;
            FromNib = nibNameOrNull != null;
        }

        internal bool FromNib { get; set; }
        public virtual string NibName { get; }
        public virtual NSBundle NibBundle { get; }
        public virtual string Identifier { get; set; }
        public virtual CGSize PreferredContentSize { get; set; }
        public virtual bool ViewLoaded => view != null;
        internal bool Appeared { get; private set; }

        // First access loads the view: LoadView, then ViewDidLoad (as AppKit does).
        public virtual NSView View
        {
            get
            {
                if (view == null && !loading)
                {
                    loading = true;
                    try
                    {
                        LoadView();
                    }
                    finally
                    {
                        loading = false;
                    }

                    if (view != null)
                    {
                        ViewDidLoad();
                    }
                }

                return view;
            }
            set
            {
                if (view != null && view.OwnerController == this)
                {
                    view.OwnerController = null;
                }

                view = value;
                if (value != null)
                {
                    value.OwnerController = this;
                    value.NextResponder = this;
                }
            }
        }

        // The base loads the "nib": a plain view, with the outlets filled and AwakeFromNib called.
        public virtual void LoadView()
        {
            View = new NSView();
            if (FromNib)
            {
                NibLoader.FillOutlets(this);
                AwakeFromNib();
            }
        }

        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewDidLayout() { }

        // No child view controllers are kept here, so there is no parent to leave.
        public virtual void RemoveFromParentViewController() { }

        // Appearing: ViewWillAppear, a layout pass (ViewDidLayout), then ViewDidAppear once shown.
        internal void NotifyWillAppear()
        {
            if (!Appeared)
            {
                _ = View;
                ViewWillAppear();
                ViewDidLayout();
            }
        }

        internal void NotifyDidAppear()
        {
            if (!Appeared)
            {
                Appeared = true;
                ViewDidAppear();
            }
        }

        internal void NotifyDidDisappear() => Appeared = false;
    }

    public class NSStoryboard : NSObject
    {
        // What the (absent) storyboard files would say; a test or a run can fill these before use.
        // Initial: storyboard name -> registered name of the content view controller of its initial window.
        public static Dictionary<string, string> InitialControllers { get; } = new Dictionary<string, string>();
        // Scenes: "storyboard/identifier" (or just "identifier") -> registered class name.
        public static Dictionary<string, string> Scenes { get; } = new Dictionary<string, string>();

        NSStoryboard(string name) { Name = name; }

        public string Name { get; }

        public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil) => new NSStoryboard(name);

        // The initial controller is a window controller whose content is the storyboard's first scene.
        public virtual NSObject InstantiateInitialController()
        {
            string className = InitialControllers.TryGetValue(Name, out string n) ? n : NibLoader.UniqueRegisteredName(Name, typeof(NSViewController));
            var controller = new NSWindowController { Window = new NSWindow() };
            if (className != null && NibLoader.Create(className) is NSViewController content)
            {
                controller.ContentViewController = content;
            }

            return controller;
        }

        // The scene with this identifier: the class the mapping names, else the class registered under the
        // identifier, else the one registered class whose name contains the identifier.
        public virtual NSObject InstantiateControllerWithIdentifier(string identifier)
        {
            string className = Scenes.TryGetValue(Name + "/" + identifier, out string a) ? a
                : Scenes.TryGetValue(identifier, out string b) ? b
                : NibLoader.FindType(identifier) != null ? identifier
                : NibLoader.UniqueRegisteredName(identifier, typeof(NSObject), contains: true);
            return className == null ? null : NibLoader.Create(className)
                ?? throw new InvalidOperationException("Storyboard " + Name + " has no scene " + identifier);
        }
    }

    public class NSStoryboardSegue : NSObject
    {
        public NSStoryboardSegue() { }
        public NSStoryboardSegue(IntPtr handle) : base(handle) { }
        public NSStoryboardSegue(NSObjectFlag x) : base(x) { }

        public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
        {
            Identifier = identifier;
            SourceController = sourceController;
            DestinationController = destinationController;
        }

        public virtual string Identifier { get; }
        public virtual NSObject SourceController { get; }
        public virtual NSObject DestinationController { get; }
        public virtual void Perform() { }
    }

    // Creates nib/storyboard objects from the registered project classes.
    public static class NibLoader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static Dictionary<string, Type> registered;

        // What a nib sets on an outlet's object beyond its type ("Class.Outlet" -> setup); a run can fill these before use.
        public static Dictionary<string, Action<NSObject>> OutletSetup { get; } = new Dictionary<string, Action<NSObject>>();

        static Dictionary<string, Type> Registered
        {
            get
            {
                if (registered == null)
                {
                    var map = new Dictionary<string, Type>();
                    foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        Type[] types;
                        try
                        {
                            types = asm.GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            types = e.Types.Where(t => t != null).ToArray();
                        }

                        foreach (Type t in types.Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(NSObject).IsAssignableFrom(t)))
                        {
                            RegisterAttribute reg = t.GetCustomAttribute<RegisterAttribute>(false);
                            if (reg != null && !string.IsNullOrEmpty(reg.Name))
                            {
                                map[reg.Name] = t;
                            }
                        }
                    }

                    registered = map;
                }

                return registered;
            }
        }

        public static Type FindType(string registeredName) => registeredName != null && Registered.TryGetValue(registeredName, out Type t) ? t : null;

        internal static string UniqueRegisteredName(string part, Type baseType, bool contains = false)
        {
            string[] names = Registered.Where(kv => baseType.IsAssignableFrom(kv.Value)
                && (contains ? kv.Key.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0 : kv.Key.StartsWith(part, StringComparison.Ordinal)))
                .Select(kv => kv.Key).ToArray();
            return names.Length == 1 ? names[0] : null;
        }

        // Instantiates a registered class as a nib does ((IntPtr) constructor, else (NSCoder), else ()),
        // fills its outlets and calls AwakeFromNib.
        public static NSObject Create(string registeredName) => Create(FindType(registeredName), 0);

        static NSObject Create(Type type, int depth)
        {
            if (type == null || type.IsAbstract)
            {
                return null;
            }

            NSObject obj = New(type);
            if (obj == null)
            {
                return null;
            }

            // A table in a nib has at least one column.
            if (obj is NSTableView table && table.ColumnCount == 0)
            {
                table.AddColumn(new NSTableColumn());
            }

            if (obj is NSViewController vc)
            {
                vc.FromNib = true;
            }
            else
            {
                FillOutlets(obj, depth + 1);
                obj.AwakeFromNib();
            }

            return obj;
        }

        static NSObject New(Type type)
        {
            ConstructorInfo[] ctors = type.GetConstructors(Members);
            ConstructorInfo c = ctors.FirstOrDefault(x => x.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(IntPtr) }))
                ?? ctors.FirstOrDefault(x => x.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(NSCoder) }))
                ?? ctors.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (c == null)
            {
                return null;
            }

            object[] args = c.GetParameters().Length == 0 ? new object[0]
                : c.GetParameters()[0].ParameterType == typeof(IntPtr) ? new object[] { IntPtr.Zero } : new object[] { new NSCoder() };
            try
            {
                return (NSObject)c.Invoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // Each empty [Outlet] property gets a new instance of its declared type; outlet views are added to
        // the owner's view, as they would be in the nib's view hierarchy.
        public static void FillOutlets(NSObject owner) => FillOutlets(owner, 0);

        static void FillOutlets(NSObject owner, int depth)
        {
            if (depth > 4)
            {
                return;
            }

            NSView root = owner is NSViewController vc ? vc.View : owner as NSView;
            for (Type t = owner.GetType(); t != null && t != typeof(NSObject); t = t.BaseType)
            {
                foreach (PropertyInfo p in t.GetProperties(Members | BindingFlags.DeclaredOnly))
                {
                    if (p.GetCustomAttribute<OutletAttribute>() == null || !p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0
                        || p.GetValue(owner) != null || !typeof(NSObject).IsAssignableFrom(p.PropertyType))
                    {
                        continue;
                    }

                    NSObject value = Create(p.PropertyType, depth);
                    if (value != null && OutletSetup.TryGetValue(t.Name + "." + p.Name, out Action<NSObject> setup))
                    {
                        setup(value);
                    }

                    p.SetValue(owner, value);
                    if (value is NSView v && root != null && v != root)
                    {
                        root.AddSubview(v);
                    }
                }
            }
        }
    }

    public partial class NSView
    {
        internal NSViewController OwnerController { get; set; }
    }
}
