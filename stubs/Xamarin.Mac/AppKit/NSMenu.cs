// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): menus, the menu-bar
// status item and popovers (a transient one closes on a click outside it). Opening, choosing and closing call the
// delegates as AppKit does; nothing is shown.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSMenu : NSObject
    {
        readonly List<NSMenuItem> items = new List<NSMenuItem>();

        public NSMenu() { }
        public NSMenu(string aTitle) { Title = aTitle; }

        public virtual string Title { get; set; } = string.Empty;
        public virtual bool AutoEnablesItems { get; set; } = true;
        public virtual NSObject WeakDelegate { get; set; }
        public virtual CGSize Size => new CGSize(200, 22 * items.Count(i => !i.Hidden));
        public virtual NSMenuItem[] Items => items.ToArray();
        public virtual nint Count => items.Count;
        public virtual NSMenuItem[] ItemArray() => Items;
        public virtual NSMenuItem ItemAt(nint index) => index >= 0 && index < items.Count ? items[(int)index] : null;
        public virtual nint IndexOf(NSMenuItem item) => items.IndexOf(item);

        public virtual void AddItem(NSMenuItem newItem)
        {
            if (newItem == null)
            {
                return;
            }

            newItem.Menu?.RemoveItem(newItem);
            items.Add(newItem);
            newItem.Menu = this;
        }

        public virtual void RemoveItem(NSMenuItem item)
        {
            if (items.Remove(item))
            {
                item.Menu = null;
            }
        }


        public virtual void RemoveAllItems()
        {
            foreach (NSMenuItem i in items.ToArray())
            {
                RemoveItem(i);
            }
        }

        public bool IsOpen { get; private set; }

        // Tracking a pop-up menu is modal in AppKit: it opens, the user chooses or dismisses, and it closes
        // before this returns; then the chosen item's action is sent.
        public virtual bool PopUpMenu(NSMenuItem item, CGPoint location, NSView view) => Track() is NSMenuItem chosen && chosen.PerformClick();

        // Set by a test or a run to pick the item a user would choose when a pop-up menu opens; else the user at
        // the screen chooses.
        public static Func<NSMenu, NSMenuItem> ChooseOnPopUp { get; set; }

        // Opens the menu, takes the item chosen (none when dismissed) and closes it.
        internal NSMenuItem Track()
        {
            Open();
            NSMenuItem chosen = ChooseOnPopUp != null ? ChooseOnPopUp(this) : ScreenUser.Track(this);
            Close();
            return chosen?.Menu == this ? chosen : null;
        }

        // The menu opening and closing (status-item menu click, pop-up): the delegate's menuWillOpen:/menuDidClose:.
        public void Open()
        {
            IsOpen = true;
            Notify("menuWillOpen:");
        }

        public void Close()
        {
            if (IsOpen)
            {
                IsOpen = false;
                Notify("menuDidClose:");
            }
        }


        void Notify(string selector)
        {
            var sel = new Selector(selector);
            if (WeakDelegate != null && SelectorDispatch.CanInvoke(WeakDelegate, sel))
            {
                SelectorDispatch.Invoke(WeakDelegate, sel, this);
            }
        }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem() { }
        public NSMenuItem(string title) { Title = title; }
        public NSMenuItem(string title, string charCode) : this(title) { KeyEquivalent = charCode; }
        public NSMenuItem(string title, EventHandler handler) : this(title) { Activated += handler; }
        public NSMenuItem(string title, string charCode, EventHandler handler) : this(title, charCode) { Activated += handler; }

        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

        public virtual string Title { get; set; } = string.Empty;
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Hidden { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual NSCellStateValue State { get; set; }
        public virtual string KeyEquivalent { get; set; } = string.Empty;
        public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; }
        public virtual NSMenu Menu { get; internal set; }
        public virtual NSMenu Submenu { get; set; }
        public virtual bool IsSeparatorItem { get; private set; }
        public virtual NSObject Target { get; set; }
        public virtual Selector Action { get; set; }
        public virtual string ToolTip { get; set; }
        public event EventHandler Activated;
        internal bool HasAction => Activated != null || Action != null;

        // A user choosing the item: disabled, hidden and separator items do nothing.
        public bool PerformClick()
        {
            if (!Enabled || Hidden || IsSeparatorItem)
            {
                return false;
            }

            Activated?.Invoke(this, EventArgs.Empty);
            NSControl.SendAction(Target, Action, this);
            return true;
        }
    }

    public class NSStatusBar : NSObject
    {
        readonly List<NSStatusItem> items = new List<NSStatusItem>();

        public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

        public virtual NSStatusItem CreateStatusItem(nfloat length)
        {
            var item = new NSStatusItem(this, length);
            items.Add(item);
            return item;
        }

        public virtual NSStatusItem CreateStatusItem(NSStatusItemLength length) => CreateStatusItem((nfloat)(int)length);
    }

    // The window AppKit keeps in NSApplication.Windows for each status item (named as AppKit names it).
    [Register("NSStatusBarWindow")]
    internal class NSStatusBarWindow : NSWindow
    {
    }

    public class NSStatusItem : NSObject
    {
        internal NSStatusItem(NSStatusBar bar, nfloat length)
        {
            StatusBar = bar;
            Length = length;
            Button = new NSStatusBarButton { Item = this };
            var window = new NSStatusBarWindow { ContentView = Button };
            window.OrderFront(null);
        }

        public virtual NSStatusBar StatusBar { get; }
        public virtual nfloat Length { get; set; }
        public virtual NSStatusBarButton Button { get; }
        public virtual NSMenu Menu { get; set; }
        public virtual NSImage Image { get => Button.Image; set => Button.Image = value; }
        public virtual string Title { get => Button.Title; set => Button.Title = value; }
        public virtual string ToolTip { get => Button.ToolTip; set => Button.ToolTip = value; }
    }

    public class NSStatusBarButton : NSButton
    {
        internal NSStatusItem Item { get; set; }

        // A click on the menu-bar icon: with a menu set the menu opens (and closes), otherwise the action is sent.
        public override void PerformClick(NSObject sender)
        {
            NSMenu menu = Item?.Menu;
            if (menu == null)
            {
                base.PerformClick(sender);
                return;
            }

            menu.PopUpMenu(null, CGPoint.Empty, this);
        }
    }

    public interface INSPopoverDelegate : IDisposable
    {
    }

    [Register("_NSPopoverWindow")]
    internal class NSPopoverWindow : NSWindow
    {
        internal NSPopover Popover { get; set; }

        // The popover's window has no close button: closing it (Esc, Close Window) is its popover's performClose:.
        public override void PerformClose(NSObject sender) => Popover.PerformClose(sender);
    }

    public class NSPopover : NSResponder
    {
        NSPopoverWindow window;

        public virtual NSViewController ContentViewController { get; set; }
        public virtual NSObject WeakDelegate { get; set; }
        public virtual NSPopoverBehavior Behavior { get; set; }
        public virtual bool Animates { get; set; } = true;
        public virtual CGSize ContentSize { get; set; }
        public virtual bool Shown => window != null;
        public virtual NSAppearance Appearance { get; set; }
        public virtual void SetAppearance(NSAppearance appearance) => Appearance = appearance;

        // Shows the content in a child window of the positioning view's window (as AppKit does).
        public virtual void Show(CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            if (window != null || ContentViewController == null)
            {
                return;
            }

            Notify("popoverWillShow:");
            NSView content = ContentViewController.View;
            window = new NSPopoverWindow { ContentView = content, Popover = this };
            positioningView?.Window?.AddChildWindow(window, NSWindowOrderingMode.Above);
            window.OrderFront(this);
            Notify("popoverDidShow:");
        }

        public virtual void PerformClose(NSObject sender)
        {
            if (window == null)
            {
                return;
            }

            object shouldClose = SelectorDispatch.CanInvoke(WeakDelegate, new Selector("popoverShouldClose:"))
                ? SelectorDispatch.Invoke(WeakDelegate, new Selector("popoverShouldClose:"), this)
                : true;
            if (shouldClose is bool b && !b)
            {
                return;
            }

            Close();
        }

        public virtual void Close()
        {
            if (window == null)
            {
                return;
            }

            Notify("popoverWillClose:");
            NSPopoverWindow w = window;
            window = null;
            w.ParentWindow?.RemoveChildWindow(w);
            w.Close();
            Notify("popoverDidClose:");
        }

        // A click in another window (the status item's included) closes each shown transient popover, as AppKit does.
        internal static void ClickedIn(NSWindow clicked)
        {
            foreach (NSPopoverWindow w in NSApplication.SharedApplication.Windows.OfType<NSPopoverWindow>().Where(w => w != clicked).ToArray())
            {
                if (w.Popover.Behavior == NSPopoverBehavior.Transient)
                {
                    w.Popover.PerformClose(null);
                }
            }
        }

        void Notify(string selector)
        {
            var sel = new Selector(selector);
            if (WeakDelegate != null && SelectorDispatch.CanInvoke(WeakDelegate, sel))
            {
                SelectorDispatch.Invoke(WeakDelegate, sel, NSNotification.FromName(selector.Replace(":", string.Empty), this));
            }
        }
    }
}
