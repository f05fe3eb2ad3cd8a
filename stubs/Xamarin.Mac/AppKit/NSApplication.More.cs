// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): the application's
// windows, activation, menus, actions and modal sessions (the core and run loop are in NSApplication.cs).
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public partial class NSApplication
    {
        readonly List<NSWindow> windows = new List<NSWindow>();
        // The same windows front to back from the end: the one last made key is in front.
        readonly List<NSWindow> front = new List<NSWindow>();
        NSWindow keyWindow;
        NSWindow mainWindow;

        public static bool CheckForIllegalCrossThreadCalls { get; set; } = true;

        // The windows shown (ordered front and not yet closed or ordered out).
        public virtual NSWindow[] Windows
        {
            get
            {
                lock (windows)
                {
                    return windows.ToArray();
                }
            }
        }

        public virtual NSWindow KeyWindow => keyWindow;
        public virtual NSWindow MainWindow => mainWindow;
        public virtual NSMenu MainMenu { get; set; }
        public virtual NSApplicationActivationPolicy ActivationPolicy { get; set; }
        public virtual bool Active { get; private set; }

        public virtual void ActivateIgnoringOtherApps(bool flag) => Active = true;
        public virtual void DisableRelaunchOnLogin() { }

        internal void WindowShown(NSWindow w)
        {
            lock (windows)
            {
                if (!windows.Contains(w))
                {
                    windows.Add(w);
                    front.Add(w);
                    ScreenUser.Shown(w);
                }
            }
        }

        internal void WindowHidden(NSWindow w)
        {
            lock (windows)
            {
                windows.Remove(w);
                front.Remove(w);
                if (keyWindow == w)
                {
                    keyWindow = front.LastOrDefault(x => !(x is NSStatusBarWindow));
                }

                if (mainWindow == w)
                {
                    mainWindow = front.LastOrDefault(CanBeMain);
                }
            }
        }

        // Panels, popovers and the status bar window can be key but not main, as in AppKit.
        static bool CanBeMain(NSWindow w) => !(w is NSPanel) && !(w is NSStatusBarWindow) && !(w is NSPopoverWindow);

        internal void SetKeyWindow(NSWindow w)
        {
            keyWindow = w;
            lock (windows)
            {
                if (front.Remove(w))
                {
                    front.Add(w);
                }
            }
            if (CanBeMain(w))
            {
                mainWindow = w;
            }
        }

        // Sends an action: to the target, else along the key window's responder chain (first responder,
        // its views, the window, its controller), then the application and its delegate.
        public virtual bool SendAction(Selector theAction, NSObject theTarget, NSObject sender)
        {
            if (theAction == null)
            {
                return false;
            }

            foreach (NSObject candidate in ActionTargets(theTarget))
            {
                if (SelectorDispatch.CanInvoke(candidate, theAction))
                {
                    SelectorDispatch.Invoke(candidate, theAction, sender);
                    return true;
                }
            }

            return false;
        }

        IEnumerable<NSObject> ActionTargets(NSObject target)
        {
            if (target != null)
            {
                yield return target;
                yield break;
            }

            NSWindow w = keyWindow;
            for (NSResponder r = w?.FirstResponder; r != null; r = r.NextResponder)
            {
                yield return r;
            }

            if (w != null)
            {
                yield return w;
                if (w.WindowController != null)
                {
                    yield return w.WindowController;
                }
            }

            yield return this;
            if (Delegate != null)
            {
                yield return Delegate;
            }
        }

        // Modal sessions (alerts, open panels): AbortModal/StopModal end the running one.
        internal int ModalDepth;
        internal NSModalResponse? ModalEnd;

        public virtual void AbortModal() => EndModal(NSModalResponse.Abort);

        internal void EndModal(NSModalResponse response)
        {
            if (ModalDepth > 0)
            {
                ModalEnd = response;
            }
        }

        internal nint RunModalSession(NSWindow window, System.Func<nint> answer)
        {
            ModalDepth++;
            ModalEnd = null;
            try
            {
                window?.MakeKeyAndOrderFront(this);
                nint result = answer();
                return ModalEnd.HasValue ? (nint)(long)ModalEnd.Value : result;
            }
            finally
            {
                ModalDepth--;
                ModalEnd = null;
                window?.OrderOut(this);
            }
        }

    }
}
