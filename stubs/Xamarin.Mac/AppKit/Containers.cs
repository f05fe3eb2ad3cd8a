// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): scroll, stack, split and
// tab views and text views. They keep their contents and settings; a scroll view's clip view and a tab view's
// selected view fill it (see NSView.Tiles); nothing else is laid out and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSClipView : NSView
    {
        public NSClipView() { }
        public NSClipView(CGRect frameRect) : base(frameRect) { }
        public virtual NSView DocumentView { get; set; }
        public virtual bool DrawsBackground { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
    }

    public class NSScrollView : NSView
    {
        readonly NSClipView contentView = new NSClipView();

        public NSScrollView() { AddSubview(contentView); }
        public NSScrollView(CGRect frameRect) : base(frameRect) { AddSubview(contentView); }
        public NSScrollView(IntPtr handle) : base(handle) { AddSubview(contentView); }
        public NSScrollView(NSCoder coder) : base(coder) { AddSubview(contentView); }

        public virtual NSClipView ContentView => contentView;

        // The clip view fills the scroll view.
        internal override bool Tiles(NSView subview) => subview == contentView || base.Tiles(subview);

        // The document view lives in the clip view, so it finds this scroll view as its enclosing one.
        public virtual NSView DocumentView
        {
            get => contentView.DocumentView;
            set
            {
                contentView.DocumentView?.RemoveFromSuperview();
                contentView.DocumentView = value;
                if (value != null)
                {
                    contentView.AddSubview(value);
                }
            }
        }

        /// <summary>
        /// DocumentVisibleRect here is always the scroll view's own size at the origin. Scrolling,
        /// scrollers and ContentInsets have no effect on it, whereas in AppKit it is the part of
        /// the document view that is showing, in that view's coordinates.
        /// </summary>
        public virtual CGRect DocumentVisibleRect => new CGRect(CGPoint.Empty, Frame.Size);
        public virtual bool HasHorizontalScroller { get; set; }
        public virtual bool HasVerticalScroller { get; set; }
        public virtual bool AutohidesScrollers { get; set; }
        public virtual NSScrollerStyle ScrollerStyle { get; set; }
        public virtual NSScrollElasticity HorizontalScrollElasticity { get; set; }
        public virtual NSScrollElasticity VerticalScrollElasticity { get; set; }
        public virtual NSBorderType BorderType { get; set; }
        public virtual bool DrawsBackground { get => contentView.DrawsBackground; set => contentView.DrawsBackground = value; }
        public virtual NSColor BackgroundColor { get => contentView.BackgroundColor; set => contentView.BackgroundColor = value; }
        public virtual NSEdgeInsets ContentInsets { get; set; }
    }

    public class NSStackView : NSView
    {
        readonly List<NSView> arranged = new List<NSView>();
        readonly Dictionary<NSView, NSStackViewGravity> gravities = new Dictionary<NSView, NSStackViewGravity>();

        public NSStackView() { }
        public NSStackView(CGRect frameRect) : base(frameRect) { }
        public NSStackView(IntPtr handle) : base(handle) { }

        public virtual NSUserInterfaceLayoutOrientation Orientation { get; set; }
        public virtual nfloat Spacing { get; set; } = 8;
        public virtual NSLayoutAttribute Alignment { get; set; }
        public virtual NSEdgeInsets EdgeInsets { get; set; }
        public virtual NSView[] Views => arranged.ToArray();

        public virtual void AddView(NSView aView, NSStackViewGravity gravity) => InsertView(aView, (nuint)arranged.Count, gravity);

        public virtual void InsertView(NSView aView, nuint index, NSStackViewGravity gravity)
        {
            if (aView == null)
            {
                return;
            }

            arranged.Remove(aView);
            arranged.Insert((int)Math.Min(index, (nuint)arranged.Count), aView);
            gravities[aView] = gravity;
            AddSubview(aView);
        }

        public virtual void AddArrangedSubview(NSView view) => AddView(view, NSStackViewGravity.Center);

        public virtual void RemoveView(NSView aView)
        {
            arranged.Remove(aView);
            gravities.Remove(aView);
            aView?.RemoveFromSuperview();
        }

        public virtual void SetViews(NSView[] views, NSStackViewGravity gravity)
        {
            foreach (NSView v in arranged.Where(v => gravities[v] == gravity).ToArray())
            {
                RemoveView(v);
            }

            foreach (NSView v in views ?? new NSView[0])
            {
                AddView(v, gravity);
            }
        }

        /// <summary>
        /// These three setters have empty bodies, so custom spacing, hugging and visibility
        /// priorities are neither stored nor used; in AppKit they change how the stack lays out its
        /// views.
        /// </summary>
        public virtual void SetCustomSpacing(nfloat spacing, NSView afterView) { }
        public virtual void SetHuggingPriority(float priority, NSLayoutConstraintOrientation orientation) { }
        public virtual void SetVisibilityPriority(float priority, NSView aView) { }
    }

    public class NSSplitView : NSView
    {
        public NSSplitView() { }
        public NSSplitView(CGRect frameRect) : base(frameRect) { }

        public virtual bool IsVertical { get; set; }
        public virtual NSSplitViewDividerStyle DividerStyle { get; set; } = NSSplitViewDividerStyle.Thick;
        public virtual NSColor DividerColor => NSColor.Gray;
        /// <summary>
        /// DividerThickness stays 9 whatever DividerStyle is set to, whereas AppKit's thin divider
        /// style gives a 1-point divider.
        /// </summary>
        public virtual nfloat DividerThickness => 9;
        public virtual NSSplitViewDelegate Delegate { get; set; }

        // A size change lets the delegate lay the panes out (splitView:resizeSubviewsWithOldSize:).
        public override CGRect Frame
        {
            get => base.Frame;
            set
            {
                CGSize old = base.Frame.Size;
                base.Frame = value;
                // Apart from this call to the delegate, a size change does not lay out the panes
                // here, whereas AppKit's split view resizes its subviews itself when the delegate
                // does not.
                if (old != value.Size)
                {
                    Delegate?.Resize(this, old);
                }
            }
        }

    }

    public class NSSplitViewDelegate : NSObject
    {
        public virtual bool CanCollapse(NSSplitView splitView, NSView subview) => false;
        public virtual bool ShouldAdjustSize(NSSplitView splitView, NSView view) => true;
        public virtual bool ShouldHideDivider(NSSplitView splitView, nint dividerIndex) => false;
        public virtual CGRect GetEffectiveRect(NSSplitView splitView, CGRect proposedEffectiveRect, CGRect drawnRect, nint dividerIndex) => proposedEffectiveRect;
        public virtual void Resize(NSSplitView splitView, CGSize oldSize) { }
    }

    public class NSTabViewItem : NSObject
    {
        public NSTabViewItem() { }
        public NSTabViewItem(IntPtr handle) : base(handle) { }
        public NSTabViewItem(NSObject identifier) { Identifier = identifier; }

        public virtual NSObject Identifier { get; set; }
        public virtual string Label { get; set; } = string.Empty;
        NSView view;
        public virtual NSView View { get => view ??= new NSView(); set => view = value; }
        public virtual NSViewController ViewController { get; set; }
    }

    // Only the selected item's view is in the hierarchy, as in AppKit.
    public class NSTabView : NSView
    {
        readonly List<NSTabViewItem> items = new List<NSTabViewItem>();
        NSTabViewItem selected;

        public NSTabView() { }
        public NSTabView(CGRect frameRect) : base(frameRect) { }

        public virtual NSTabViewType TabViewType { get; set; }
        public virtual NSTabViewItem[] Items => items.ToArray();
        public virtual nint Count => items.Count;
        public virtual NSTabViewItem Selected => selected;
        public virtual NSObject WeakDelegate { get; set; }
        public virtual bool DrawsBackground { get; set; }

        public virtual void Add(NSTabViewItem tabViewItem) => Insert(tabViewItem, items.Count);

        public virtual void Insert(NSTabViewItem tabViewItem, nint index)
        {
            if (tabViewItem == null)
            {
                return;
            }

            items.Insert((int)Math.Min(index, items.Count), tabViewItem);
            if (selected == null)
            {
                Select(tabViewItem);
            }
        }

        public virtual void Remove(NSTabViewItem tabViewItem)
        {
            if (!items.Remove(tabViewItem))
            {
                return;
            }

            if (selected == tabViewItem)
            {
                ItemView(tabViewItem)?.RemoveFromSuperview();
                selected = null;
                if (items.Count > 0)
                {
                    Select(items[0]);
                }
            }
        }

        public virtual nint IndexOf(NSTabViewItem tabViewItem) => items.IndexOf(tabViewItem);
        /// <summary>
        /// An index out of range selects nothing and is silently ignored here, whereas AppKit
        /// raises a range exception.
        /// </summary>
        public virtual void SelectAt(nint index) => Select(index >= 0 && index < items.Count ? items[(int)index] : null);

        public virtual void Select(NSTabViewItem tabViewItem)
        {
            if (tabViewItem == null || tabViewItem == selected || !items.Contains(tabViewItem))
            {
                return;
            }

            if (TabNotify("tabView:shouldSelectTabViewItem:", tabViewItem) is bool ok && !ok)
            {
                return;
            }

            TabNotify("tabView:willSelectTabViewItem:", tabViewItem);
            ItemView(selected)?.RemoveFromSuperview();
            selected = tabViewItem;
            NSView v = ItemView(tabViewItem);
            if (v != null)
            {
                AddSubview(v);
            }

            TabNotify("tabView:didSelectTabViewItem:", tabViewItem);
        }

        // The selected item's view fills the tab view.
        internal override bool Tiles(NSView subview) => true;

        static NSView ItemView(NSTabViewItem item) => item?.View ?? item?.ViewController?.View;

        object TabNotify(string selector, NSTabViewItem item)
        {
            var sel = new Selector(selector);
            return WeakDelegate != null && SelectorDispatch.CanInvoke(WeakDelegate, sel) ? SelectorDispatch.Invoke(WeakDelegate, sel, this, item) : null;
        }
    }

    public delegate bool NSTextViewLink(NSTextView textView, NSObject link, nuint charIndex);

    public class NSTextStorage : NSMutableAttributedString
    {
        public NSTextStorage() { }
    }

    public class NSText : NSView
    {
        public NSText() { }
        public NSText(CGRect frameRect) : base(frameRect) { }

        public virtual string Value { get => TextStorage.Value; set => TextStorage.SetString(new NSAttributedString(value ?? string.Empty)); }
        public virtual NSTextStorage TextStorage { get; } = new NSTextStorage();
        public virtual NSFont Font { get; set; }
        public virtual NSColor TextColor { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual NSTextAlignment Alignment { get; set; }
        public virtual bool Editable { get; set; } = true;
        public virtual bool Selectable { get; set; } = true;
        public virtual bool DrawsBackground { get; set; } = true;
        /// <summary>
        /// SizeToFit does nothing here, whereas in AppKit it resizes the view to fit its text.
        /// </summary>
        public virtual void SizeToFit() { }
    }

    public class NSTextView : NSText
    {
        public NSTextView() { }
        public NSTextView(CGRect frameRect) : base(frameRect) { }

        public virtual NSDictionary LinkTextAttributes { get; set; }
        public NSTextViewLink LinkClicked { get; set; }

        // Plays a user's click on a link in the text: the LinkClicked handler decides (true = handled).
        public bool ClickLink(NSObject link, nuint charIndex) => LinkClicked?.Invoke(this, link, charIndex) ?? false;
    }
}
