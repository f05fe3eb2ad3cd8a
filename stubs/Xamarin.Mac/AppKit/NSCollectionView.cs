// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): collection views.
// ReloadData prepares the layout and asks the data source for the sections, item counts and the items that
// lie in the view's bounds, as AppKit does, and so does a new size; items are reused through MakeItem. Nothing
// is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSCollectionViewDataSource : IDisposable
    {
    }

    public interface INSCollectionViewDelegate : IDisposable
    {
    }

    public class NSCollectionViewDataSource : NSObject, INSCollectionViewDataSource
    {
        [Export("numberOfSectionsInCollectionView:")]
        public virtual nint GetNumberOfSections(NSCollectionView collectionView) => 1;

        [Export("collectionView:numberOfItemsInSection:")]
        public virtual nint GetNumberofItems(NSCollectionView collectionView, nint section) => 0;

        [Export("collectionView:itemForRepresentedObjectAtIndexPath:")]
        public virtual NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath) => null;
    }

    public class NSCollectionViewDelegate : NSObject, INSCollectionViewDelegate
    {
        [Export("collectionView:didSelectItemsAtIndexPaths:")]
        public virtual void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths) { }

        [Export("collectionView:didDeselectItemsAtIndexPaths:")]
        public virtual void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths) { }
    }

    public class NSCollectionViewDelegateFlowLayout : NSCollectionViewDelegate
    {
        [Export("collectionView:layout:sizeForItemAtIndexPath:")]
        public virtual CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath) =>
            (collectionViewLayout as NSCollectionViewFlowLayout)?.ItemSize ?? CGSize.Empty;

        [Export("collectionView:layout:insetForSectionAtIndex:")]
        public virtual NSEdgeInsets InsetForSection(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) =>
            (collectionViewLayout as NSCollectionViewFlowLayout)?.SectionInset ?? new NSEdgeInsets();

        [Export("collectionView:layout:minimumLineSpacingForSectionAtIndex:")]
        public virtual nfloat MinimumLineSpacing(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) =>
            (collectionViewLayout as NSCollectionViewFlowLayout)?.MinimumLineSpacing ?? 0;

        [Export("collectionView:layout:minimumInteritemSpacingForSectionAtIndex:")]
        public virtual nfloat MinimumInteritemSpacingForSection(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) =>
            (collectionViewLayout as NSCollectionViewFlowLayout)?.MinimumInteritemSpacing ?? 0;
    }

    public class NSCollectionViewItem : NSViewController
    {
        public NSCollectionViewItem() { }
        public NSCollectionViewItem(IntPtr handle) : base(handle) { }
        public NSCollectionViewItem(NSCoder coder) : base(coder) { }

        public virtual bool Selected { get; set; }
        public virtual NSCollectionView CollectionView { get; internal set; }
    }

    public class NSCollectionViewLayoutAttributes : NSObject
    {
        public static NSCollectionViewLayoutAttributes CreateForItem(NSIndexPath indexPath) => new NSCollectionViewLayoutAttributes { IndexPath = indexPath };

        public virtual NSIndexPath IndexPath { get; private set; }
        public virtual CGRect Frame { get; set; }
    }

    public class NSCollectionViewLayout : NSObject
    {
        public virtual NSCollectionView CollectionView { get; internal set; }
        public virtual CGSize CollectionViewContentSize => CGSize.Empty;
        public virtual void PrepareLayout() { }
        public virtual NSCollectionViewLayoutAttributes[] GetLayoutAttributesForElements(CGRect rect) => new NSCollectionViewLayoutAttributes[0];
        public virtual NSCollectionViewLayoutAttributes GetLayoutAttributesForItem(NSIndexPath indexPath) => null;
        public virtual bool ShouldInvalidateLayout(CGRect newBounds) => false;
    }

    // Lays the items out in one line along the scroll direction, with the delegate's sizes and spacing.
    public class NSCollectionViewFlowLayout : NSCollectionViewLayout
    {
        readonly Dictionary<NSIndexPath, NSCollectionViewLayoutAttributes> frames = new Dictionary<NSIndexPath, NSCollectionViewLayoutAttributes>();
        CGSize content;

        public virtual CGSize ItemSize { get; set; } = new CGSize(50, 50);
        public virtual nfloat MinimumLineSpacing { get; set; } = 10;
        public virtual nfloat MinimumInteritemSpacing { get; set; } = 10;
        public virtual NSEdgeInsets SectionInset { get; set; }
        public virtual NSCollectionViewScrollDirection ScrollDirection { get; set; }
        public override CGSize CollectionViewContentSize => content;

        public override void PrepareLayout()
        {
            frames.Clear();
            NSCollectionView cv = CollectionView;
            if (cv == null)
            {
                return;
            }

            NSObject d = cv.WeakDelegate;
            bool horizontal = ScrollDirection == NSCollectionViewScrollDirection.Horizontal;
            nfloat along = 0, across = 0;
            // Unlike AppKit's flow layout, which wraps items into lines that fit the bounds, each
            // item here follows the last along the scroll direction. MinimumInteritemSpacing and
            // the delegate's interitem answer are never read.
            for (nint s = 0; s < cv.NumberOfSections; s++)
            {
                NSEdgeInsets inset = NSTableView.Ask(d, "collectionView:layout:insetForSectionAtIndex:", cv, this, s) is NSEdgeInsets i ? i : SectionInset;
                nfloat spacing = NSTableView.Ask(d, "collectionView:layout:minimumLineSpacingForSectionAtIndex:", cv, this, s) is nfloat m ? m : MinimumLineSpacing;
                along += horizontal ? inset.Left : inset.Top;
                for (nint n = 0; n < cv.GetNumberOfItems(s); n++)
                {
                    NSIndexPath path = NSIndexPath.FromItemSection(n, s);
                    CGSize size = NSTableView.Ask(d, "collectionView:layout:sizeForItemAtIndexPath:", cv, this, path) is CGSize z ? z : ItemSize;
                    CGRect frame = horizontal ? new CGRect(along, inset.Top, size.Width, size.Height) : new CGRect(inset.Left, along, size.Width, size.Height);
                    frames[path] = new NSCollectionViewLayoutAttributes { Frame = frame };
                    along += (horizontal ? size.Width : size.Height) + spacing;
                    across = (nfloat)Math.Max((double)across, (double)(horizontal ? size.Height + inset.Top + inset.Bottom : size.Width + inset.Left + inset.Right));
                }

                along += horizontal ? inset.Right : inset.Bottom;
            }

            content = horizontal ? new CGSize(along, across) : new CGSize(across, along);
        }

        public override NSCollectionViewLayoutAttributes[] GetLayoutAttributesForElements(CGRect rect) =>
            frames.Where(kv => kv.Value.Frame.IntersectsWith(rect)).Select(kv => Attributes(kv.Key)).ToArray();

        public override NSCollectionViewLayoutAttributes GetLayoutAttributesForItem(NSIndexPath indexPath) =>
            indexPath != null && frames.ContainsKey(indexPath) ? Attributes(indexPath) : null;

        NSCollectionViewLayoutAttributes Attributes(NSIndexPath path)
        {
            NSCollectionViewLayoutAttributes a = NSCollectionViewLayoutAttributes.CreateForItem(path);
            a.Frame = frames[path].Frame;
            return a;
        }

        public override bool ShouldInvalidateLayout(CGRect newBounds) => false;
    }

    internal sealed class IndexSet : NSIndexSet
    {
        public IndexSet(IEnumerable<nuint> items)
        {
            foreach (nuint i in items)
            {
                indexes.Add(i);
            }
        }
    }

    public class NSCollectionView : NSView
    {
        readonly Dictionary<string, Type> itemClasses = new Dictionary<string, Type>();
        readonly Dictionary<string, Stack<NSCollectionViewItem>> reusePool = new Dictionary<string, Stack<NSCollectionViewItem>>();
        readonly Dictionary<NSIndexPath, NSCollectionViewItem> items = new Dictionary<NSIndexPath, NSCollectionViewItem>();
        readonly List<NSIndexPath> selection = new List<NSIndexPath>();
        NSCollectionViewLayout layout;
        nint[] counts = new nint[0];
        bool loaded;

        public NSCollectionView() { }
        public NSCollectionView(CGRect frameRect) : base(frameRect) { }
        public NSCollectionView(IntPtr handle) : base(handle) { }
        public NSCollectionView(NSCoder coder) : base(coder) { }

        public virtual NSObject WeakDataSource { get; set; }
        public virtual NSObject WeakDelegate { get; set; }
        public virtual INSCollectionViewDataSource DataSource { get => WeakDataSource as INSCollectionViewDataSource; set => WeakDataSource = value as NSObject; }
        public virtual INSCollectionViewDelegate Delegate { get => WeakDelegate as INSCollectionViewDelegate; set => WeakDelegate = value as NSObject; }
        public virtual bool Selectable { get; set; }
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual bool AllowsEmptySelection { get; set; } = true;
        public virtual NSColor[] BackgroundColors { get; set; }

        public virtual NSCollectionViewLayout CollectionViewLayout
        {
            get => layout;
            set
            {
                layout = value;
                if (value != null)
                {
                    value.CollectionView = this;
                }
            }
        }

        // Its items' views are placed by the layout.
        internal override bool Tiles(NSView subview) => false;

        // A new size: the data is loaded if it never was (AppKit loads it at the first layout), else the layout is
        // prepared again if it asks to be, and the items then in the bounds are placed and loaded.
        public override CGRect Frame
        {
            get => base.Frame;
            set
            {
                bool resized = base.Frame.Size != value.Size;
                base.Frame = value;
                if (resized && !loaded)
                {
                    ReloadData();
                }
                else if (resized && layout != null)
                {
                    if (layout.ShouldInvalidateLayout(Bounds))
                    {
                        layout.PrepareLayout();
                    }

                    foreach (NSCollectionViewLayoutAttributes a in Visible())
                    {
                        if (items.TryGetValue(a.IndexPath, out NSCollectionViewItem shown) && shown.View != null)
                        {
                            shown.View.Frame = a.Frame;
                        }
                        else if (!items.ContainsKey(a.IndexPath))
                        {
                            LoadItem(a);
                        }
                    }

                    SyncSelection();
                }
            }
        }

        public virtual nint NumberOfSections => counts.Length;
        public virtual nint GetNumberOfItems(nint section) => section >= 0 && section < counts.Length ? counts[section] : 0;

        public virtual NSSet SelectionIndexPaths
        {
            get => new NSSet<NSIndexPath>(selection.ToArray());
            set
            {
                selection.Clear();
                selection.AddRange(value?.ToArray<NSIndexPath>() ?? new NSIndexPath[0]);
                SyncSelection();
            }
        }

        // Indexes of the selected items of section 0.
        public virtual NSIndexSet SelectionIndexes
        {
            get => new IndexSet(selection.Where(p => p.Section == 0).Select(p => (nuint)p.Item));
            set => SelectionIndexPaths = new NSSet<NSIndexPath>((value?.ToArray() ?? new nuint[0]).Select(i => NSIndexPath.FromItemSection((nint)i, 0)).ToArray());
        }

        public virtual void RegisterClassForItem(Type itemClass, string identifier) => itemClasses[identifier] = itemClass;

        // A recycled item with this identifier, else a new instance of the class registered for it.
        public virtual NSCollectionViewItem MakeItem(string identifier, NSIndexPath indexPath)
        {
            if (identifier != null && reusePool.TryGetValue(identifier, out Stack<NSCollectionViewItem> pool) && pool.Count > 0)
            {
                // A recycled item is returned as it was left, with no prepareForReuse call; AppKit
                // calls prepareForReuse on an item before handing it out again.
                return pool.Pop();
            }

            if (identifier != null && itemClasses.TryGetValue(identifier, out Type t))
            {
                var item = (NSCollectionViewItem)Activator.CreateInstance(t);
                item.Identifier = identifier;
                return item;
            }

            // An identifier with no registered class gives null in this stub. AppKit also looks
            // for a nib with that name and raises an exception if it finds none.
            return null;
        }

        public virtual NSCollectionViewItem GetItem(NSIndexPath indexPath) => indexPath != null && items.TryGetValue(indexPath, out NSCollectionViewItem i) ? i : null;
        public virtual NSCollectionViewItem ItemAtIndex(nint index) => GetItem(NSIndexPath.FromItemSection(index, 0));
        public virtual NSCollectionViewLayoutAttributes GetLayoutAttributes(NSIndexPath indexPath) => layout?.GetLayoutAttributesForItem(indexPath);

        public virtual void ReloadData()
        {
            loaded = true;
            foreach (NSCollectionViewItem old in items.Values)
            {
                old.View?.RemoveFromSuperview();
                old.Selected = false;
                if (old.Identifier != null)
                {
                    if (!reusePool.TryGetValue(old.Identifier, out Stack<NSCollectionViewItem> pool))
                    {
                        reusePool[old.Identifier] = pool = new Stack<NSCollectionViewItem>();
                    }

                    pool.Push(old);
                }
            }

            items.Clear();
            NSObject ds = WeakDataSource;
            nint sections = NSTableView.Ask(ds, "numberOfSectionsInCollectionView:", this) as nint? ?? 1;
            counts = new nint[(int)Math.Max(0, (long)sections)];
            for (int s = 0; s < counts.Length; s++)
            {
                counts[s] = NSTableView.Ask(ds, "collectionView:numberOfItemsInSection:", this, (nint)s) as nint? ?? 0;
            }

            selection.RemoveAll(p => p.Section >= counts.Length || p.Item >= counts[p.Section]);
            layout?.PrepareLayout();
            foreach (NSCollectionViewLayoutAttributes a in Visible())
            {
                LoadItem(a);
            }

            SyncSelection();
        }

        // The layout's items that lie in the bounds: only those are loaded, none while the view has no size.
        NSCollectionViewLayoutAttributes[] Visible() =>
            layout == null || Bounds.Width <= 0 || Bounds.Height <= 0 ? new NSCollectionViewLayoutAttributes[0]
                : (layout.GetLayoutAttributesForElements(Bounds) ?? new NSCollectionViewLayoutAttributes[0])
                    .Where(a => a?.IndexPath != null && a.IndexPath.Section < counts.Length && a.IndexPath.Item < counts[a.IndexPath.Section]).ToArray();

        void LoadItem(NSCollectionViewLayoutAttributes attributes)
        {
            NSIndexPath path = attributes.IndexPath;
            if (!(NSTableView.Ask(WeakDataSource, "collectionView:itemForRepresentedObjectAtIndexPath:", this, path) is NSCollectionViewItem item))
            {
                return;
            }

            items[path] = item;
            item.CollectionView = this;
            NSView v = item.View;
            if (v != null)
            {
                v.Frame = attributes.Frame;
                AddSubview(v);
            }
        }

        public virtual void ReloadItems(NSSet indexPaths)
        {
            NSIndexPath[] reload = indexPaths?.ToArray<NSIndexPath>() ?? new NSIndexPath[0];
            foreach (NSCollectionViewLayoutAttributes a in Visible().Where(a => reload.Contains(a.IndexPath)))
            {
                if (items.TryGetValue(a.IndexPath, out NSCollectionViewItem old))
                {
                    old.View?.RemoveFromSuperview();
                    items.Remove(a.IndexPath);
                }

                LoadItem(a);
            }

            SyncSelection();
        }

        /// <summary>
        /// Does nothing in this stub; AppKit scrolls the enclosing scroll view so the items show at
        /// the given position.
        /// </summary>
        public virtual void ScrollToItems(NSSet indexPaths, NSCollectionViewScrollPosition scrollPosition) { }

        // Selection set by code (AppKit does not tell the delegate).
        public virtual void SelectItems(NSSet indexPaths, NSCollectionViewScrollPosition scrollPosition)
        {
            // The scroll position is ignored here, while AppKit also scrolls to the items as it
            // selects them.
            foreach (NSIndexPath p in indexPaths?.ToArray<NSIndexPath>() ?? new NSIndexPath[0])
            {
                if (!selection.Contains(p))
                {
                    selection.Add(p);
                }
            }

            SyncSelection();
        }

        public virtual void DeselectItems(NSSet indexPaths)
        {
            foreach (NSIndexPath p in indexPaths?.ToArray<NSIndexPath>() ?? new NSIndexPath[0])
            {
                selection.Remove(p);
            }

            SyncSelection();
        }

        public virtual void DeselectAll(NSObject sender)
        {
            selection.Clear();
            SyncSelection();
        }

        void SyncSelection()
        {
            foreach (KeyValuePair<NSIndexPath, NSCollectionViewItem> kv in items)
            {
                bool on = selection.Contains(kv.Key);
                if (kv.Value.Selected != on)
                {
                    kv.Value.Selected = on;
                }
            }
        }

        // Plays a user's click on an item: the selection changes and the delegate is told, as AppKit does.
        public void ClickItem(NSIndexPath indexPath)
        {
            if (!Selectable || indexPath == null || GetItem(indexPath) == null)
            {
                return;
            }

            // Unlike AppKit, the delegate is not asked beforehand through
            // shouldSelectItemsAtIndexPaths or shouldDeselectItemsAtIndexPaths, so it cannot veto
            // the change; it is only told after the selection has changed.
            NSIndexPath[] deselect = AllowsMultipleSelection ? new NSIndexPath[0] : selection.Where(p => !p.Equals(indexPath)).ToArray();
            bool wasSelected = selection.Contains(indexPath);
            if (deselect.Length > 0)
            {
                DeselectItems(new NSSet<NSIndexPath>(deselect));
                NSTableView.Ask(WeakDelegate, "collectionView:didDeselectItemsAtIndexPaths:", this, new NSSet<NSIndexPath>(deselect));
            }

            if (AllowsMultipleSelection && wasSelected && (AllowsEmptySelection || selection.Count > 1))
            {
                DeselectItems(new NSSet<NSIndexPath>(indexPath));
                NSTableView.Ask(WeakDelegate, "collectionView:didDeselectItemsAtIndexPaths:", this, new NSSet<NSIndexPath>(indexPath));
            }
            else if (!wasSelected)
            {
                SelectItems(new NSSet<NSIndexPath>(indexPath), NSCollectionViewScrollPosition.None);
                NSTableView.Ask(WeakDelegate, "collectionView:didSelectItemsAtIndexPaths:", this, new NSSet<NSIndexPath>(indexPath));
            }
        }

        // A mouse-down no item's view took: a selectable collection view tracks the mouse until it is released and
        // clicks the item the click landed in; else the item's view gets the mouse-up.
        public override void MouseDown(NSEvent theEvent)
        {
            if (!Selectable)
            {
                base.MouseDown(theEvent);
                return;
            }

            theEvent.Tracked = true;
            for (NSView v = theEvent.Hit; v != null; v = v.Superview)
            {
                if (items.FirstOrDefault(kv => kv.Value.View == v).Key is NSIndexPath path)
                {
                    ClickItem(path);
                    return;
                }
            }
        }
    }
}
