// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): windows and window
// controllers. Showing a window marks it visible and lists it in NSApplication.Windows; closing hides it,
// posts NSWindow.WillCloseNotification, raises WillClose and tells the delegate (windowWillClose:).
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    /// <summary>
    /// A stub whose windows keep frame, visibility, content, child windows and sheets in memory.
    /// Ordering a window front or out notifies its content view controller and the shared
    /// application, and Close notifies observers and the delegate, closes child windows and sheets,
    /// and hides the window.
    /// </summary>
    public delegate bool NSWindowShouldClose(NSObject sender);

    public interface INSWindowDelegate : IDisposable
    {
    }

    public class NSWindow : NSResponder
    {
        public static readonly NSString WillCloseNotification = new NSString("NSWindowWillCloseNotification");

        readonly List<NSWindow> childWindows = new List<NSWindow>();
        NSView contentView;
        NSViewController contentViewController;
        CGRect frame = new CGRect(0, 0, 480, 360);

        public NSWindow() { }
        public NSWindow(IntPtr handle) : base(handle) { }
        public NSWindow(NSCoder coder) : base(coder) { }

        /// <summary>
        /// Here the rectangle becomes the whole frame, and the backing and defer arguments are
        /// ignored. AppKit treats it as the content rectangle, so there the frame also takes in the
        /// title bar.
        /// </summary>
        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
            frame = contentRect;
            StyleMask = aStyle;
        }

        public virtual string Title { get; set; } = string.Empty;
        public virtual NSWindowStyle StyleMask { get; set; } = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable;
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool ReleasedWhenClosed { get; set; } = true;
        public virtual bool PreventsApplicationTerminationWhenModal { get; set; } = true;
        public virtual bool MovableByWindowBackground { get; set; }
        public virtual bool TitlebarAppearsTransparent { get; set; }
        public virtual NSWindowTitleVisibility TitleVisibility { get; set; }
        public virtual NSAppearance Appearance { get; set; }
        public virtual nint Level { get; set; }
        public virtual bool IsVisible { get; private set; }
        public virtual bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;
        public virtual bool IsMainWindow => NSApplication.SharedApplication.MainWindow == this;
        public virtual CGPoint MouseLocationOutsideOfEventStream { get; set; }
        public virtual NSWindow ParentWindow { get; private set; }
        public virtual NSWindow SheetParent { get; private set; }
        public virtual NSWindow AttachedSheet { get; private set; }
        public virtual NSResponder FirstResponder { get; private set; }
        public virtual NSWindowController WindowController { get; internal set; }
        public virtual NSObject WeakDelegate { get; set; }
        public NSWindowShouldClose WindowShouldClose { get; set; }
        public event EventHandler WillClose;
        public event EventHandler DidResize;

        public virtual CGRect Frame => frame;

        public virtual void SetFrame(CGRect frameRect, bool display)
        {
            bool resized = frameRect.Size != frame.Size;
            frame = frameRect;
            if (contentView != null)
            {
                contentView.Frame = new CGRect(CGPoint.Empty, frameRect.Size);
            }

            if (resized)
            {
                DidResize?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The animate argument is ignored, so the resize is always immediate, whereas AppKit
        /// animates it when asked.
        /// </summary>
        public virtual void SetFrame(CGRect frameRect, bool display = true, bool animate = false) => SetFrame(frameRect, display);
        /// <summary>
        /// Here the size is given to the whole frame; in AppKit it is the content area's size, and
        /// the frame grows by the title bar.
        /// </summary>
        public virtual void SetContentSize(CGSize aSize) => SetFrame(new CGRect(frame.Location, aSize), true);
        /// <summary>
        /// This centers on a fixed 1440 by 900 area and leaves the frame's size alone. AppKit
        /// centers on the window's actual screen and places it slightly above the vertical middle.
        /// </summary>
        public virtual void Center() => frame = new CGRect((1440 - frame.Width) / 2, (900 - frame.Height) / 2, frame.Width, frame.Height);

        public virtual NSView ContentView
        {
            get => contentView ??= NewContentView();
            set
            {
                contentView?.SetWindow(null);
                contentView = value;
                if (value != null)
                {
                    value.RemoveFromSuperview();
                    value.SetWindow(this);
                    value.NextResponder = this;
                    if (value.Frame.Size.IsEmpty)
                    {
                        value.Frame = new CGRect(CGPoint.Empty, frame.Size);
                    }
                }
            }
        }

        NSView NewContentView()
        {
            var v = new NSView(new CGRect(CGPoint.Empty, frame.Size));
            v.SetWindow(this);
            v.NextResponder = this;
            return v;
        }

        // Setting the content controller loads its view and makes it the content view, as AppKit does.
        public virtual NSViewController ContentViewController
        {
            get => contentViewController;
            set
            {
                NSViewController old = contentViewController;
                contentViewController = value;
                ContentView = value?.View;
                if (IsVisible)
                {
                    old?.NotifyDidDisappear();
                    value?.NotifyWillAppear();
                    value?.NotifyDidAppear();
                }
            }
        }

        // Ordering a window front shows it (the first time: view controller appear calls).
        public virtual void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderFront(sender);
            MakeKeyWindow();
        }

        public virtual void OrderFront(NSObject sender)
        {
            if (IsVisible)
            {
                return;
            }

            NSViewController vc = ShownController;
            vc?.NotifyWillAppear();
            IsMiniaturized = false;
            IsVisible = true;
            NSApplication.SharedApplication.WindowShown(this);
            vc?.NotifyDidAppear();
        }

        // The controller told about appearing: the content view controller, else the one owning the content view.
        NSViewController ShownController => contentViewController ?? contentView?.OwnerController;

        public virtual void OrderFrontRegardless() => OrderFront(null);

        public virtual void OrderOut(NSObject sender)
        {
            if (!IsVisible)
            {
                return;
            }

            NSViewController vc = ShownController;
            IsVisible = false;
            NSApplication.SharedApplication.WindowHidden(this);
            vc?.NotifyDidDisappear();
        }

        // Minimize (the window's button, or performMiniaturize: from the Window menu): a window that may be minimized
        // goes to the Dock, off screen, until it is ordered front again.
        public virtual bool IsMiniaturized { get; private set; }

        public virtual void PerformMiniaturize(NSObject sender) => Miniaturize(sender);

        public virtual void Miniaturize(NSObject sender)
        {
            if (IsVisible && StyleMask.HasFlag(NSWindowStyle.Miniaturizable))
            {
                OrderOut(sender);
                IsMiniaturized = true;
            }
        }

        public virtual void MakeKeyWindow()
        {
            if (IsVisible)
            {
                NSApplication.SharedApplication.SetKeyWindow(this);
            }
        }


        public virtual bool MakeFirstResponder(NSResponder aResponder)
        {
            if (aResponder != null && !aResponder.BecomeFirstResponder())
            {
                return false;
            }

            FirstResponder = aResponder;
            return true;
        }

        // The user's click on the close button: asks WindowShouldClose / windowShouldClose: first.
        public virtual void PerformClose(NSObject sender)
        {
            if (!StyleMask.HasFlag(NSWindowStyle.Closable))
            {
                return;
            }

            if (WindowShouldClose != null && !WindowShouldClose(this))
            {
                return;
            }

            var should = new Selector("windowShouldClose:");
            if (WeakDelegate != null && SelectorDispatch.CanInvoke(WeakDelegate, should) && SelectorDispatch.Invoke(WeakDelegate, should, this) is bool ok && !ok)
            {
                return;
            }

            Close();
        }

        public virtual void Close()
        {
            if (closing)
            {
                return;
            }

            closing = true;
            try
            {
                NSNotification note = NSNotification.FromName(WillCloseNotification, this);
                NSNotificationCenter.DefaultCenter.PostNotification(note);
                WillClose?.Invoke(this, EventArgs.Empty);
                var sel = new Selector("windowWillClose:");
                if (WeakDelegate != null && SelectorDispatch.CanInvoke(WeakDelegate, sel))
                {
                    SelectorDispatch.Invoke(WeakDelegate, sel, note);
                }

                foreach (NSWindow child in childWindows.ToArray())
                {
                    child.Close();
                }

                AttachedSheet?.Close();
                SheetParent?.EndSheet(this);
                ParentWindow?.RemoveChildWindow(this);
                OrderOut(this);
            }
            finally
            {
                closing = false;
            }
        }

        bool closing;

        public virtual void AddChildWindow(NSWindow childWin, NSWindowOrderingMode place)
        {
            if (childWin != null && !childWindows.Contains(childWin))
            {
                childWindows.Add(childWin);
                childWin.ParentWindow = this;
            }
        }

        public virtual void RemoveChildWindow(NSWindow childWin)
        {
            if (childWin != null && childWindows.Remove(childWin))
            {
                childWin.ParentWindow = null;
            }
        }

        // Sheets: the sheet is shown attached to this window until EndSheet, which calls the handler.
        readonly Dictionary<NSWindow, Action<nint>> sheetHandlers = new Dictionary<NSWindow, Action<nint>>();

        public virtual void BeginSheet(NSWindow sheetWindow, Action<nint> completionHandler)
        {
            if (sheetWindow == null)
            {
                return;
            }

            AttachedSheet = sheetWindow;
            sheetWindow.SheetParent = this;
            sheetHandlers[sheetWindow] = completionHandler;
            sheetWindow.MakeKeyAndOrderFront(this);
        }

        public virtual void EndSheet(NSWindow sheetWindow) => EndSheet(sheetWindow, (nint)(long)NSModalResponse.Stop);

        public virtual void EndSheet(NSWindow sheetWindow, nint returnCode)
        {
            if (sheetWindow == null || sheetWindow.SheetParent != this)
            {
                return;
            }

            sheetWindow.SheetParent = null;
            if (AttachedSheet == sheetWindow)
            {
                AttachedSheet = null;
            }

            sheetHandlers.Remove(sheetWindow, out Action<nint> handler);
            sheetWindow.OrderOut(this);
            handler?.Invoke(returnCode);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && IsVisible)
            {
                OrderOut(this);
            }

            base.Dispose(disposing);
        }
    }

    public enum NSBackingStore : ulong { Retained = 0, Nonretained = 1, Buffered = 2 }

    public class NSPanel : NSWindow
    {
    }

    public class NSWindowController : NSResponder
    {
        NSWindow window;

        public NSWindowController() { }
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindowController(NSCoder coder) : base(coder) { }
        public NSWindowController(NSWindow window) { Window = window; }

        public virtual NSWindow Window
        {
            get => window;
            set
            {
                window = value;
                if (value != null)
                {
                    value.WindowController = this;
                }
            }
        }

        public virtual NSViewController ContentViewController
        {
            get => Window?.ContentViewController;
            set
            {
                if (Window == null)
                {
                    Window = new NSWindow();
                }

                Window.ContentViewController = value;
            }
        }

        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);
        public virtual void Close() => window?.Close();
    }
}
