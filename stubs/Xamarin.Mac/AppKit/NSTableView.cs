// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): view-based table and
// outline views. ReloadData asks the data source and delegate (subclass overrides or [Export]ed methods of
// any object) for the counts, row views, cell views and heights, as AppKit does; views are reused through
// MakeView. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSTableViewDataSource : IDisposable
    {
    }

    public interface INSTableViewDelegate : IDisposable
    {
    }

    public interface INSOutlineViewDataSource : IDisposable
    {
    }

    public interface INSOutlineViewDelegate : IDisposable
    {
    }

    /// <summary>
    /// These members return fixed defaults (no rows, a null value, not expandable, the table's
    /// RowHeight, consent to select) when not overridden; in Xamarin.Mac the base members of these
    /// model classes throw if they are called.
    /// </summary>
    public class NSTableViewDataSource : NSObject, INSTableViewDataSource
    {
        [Export("numberOfRowsInTableView:")]
        public virtual nint GetRowCount(NSTableView tableView) => 0;

        [Export("tableView:objectValueForTableColumn:row:")]
        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
    }

    public class NSTableViewDelegate : NSObject, INSTableViewDelegate
    {
        [Export("tableView:viewForTableColumn:row:")]
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;

        // Xamarin names this GetRowView; the app's code overrides it under this name.
        [Export("tableView:rowViewForRow:")]
        public virtual NSTableRowView CoreGetRowView(NSTableView tableView, nint row) => null;

        [Export("tableView:heightOfRow:")]
        public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => tableView.RowHeight;

        [Export("tableView:shouldSelectRow:")]
        public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;

        [Export("tableView:shouldSelectTableColumn:")]
        public virtual bool ShouldSelectTableColumn(NSTableView tableView, NSTableColumn tableColumn) => true;

        [Export("tableView:didAddRowView:forRow:")]
        public virtual void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
    }

    public class NSOutlineViewDataSource : NSObject, INSOutlineViewDataSource
    {
        [Export("outlineView:numberOfChildrenOfItem:")]
        public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;

        [Export("outlineView:child:ofItem:")]
        public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;

        [Export("outlineView:isItemExpandable:")]
        public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
    }

    public class NSTableColumn : NSObject
    {
        public NSTableColumn() : this(string.Empty) { }
        public NSTableColumn(string identifier) { Identifier = identifier; }

        public virtual string Identifier { get; set; }
        public virtual nfloat Width { get; set; } = 100;
        public virtual nfloat MinWidth { get; set; } = 10;
        public virtual bool Editable { get; set; } = true;
        public virtual bool Hidden { get; set; }
        public virtual NSTableColumnResizing ResizingMask { get; set; }
        public virtual NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell();
        public virtual string Title { get => HeaderCell.StringValue; set => HeaderCell.StringValue = value; }
        public virtual NSTableView TableView { get; internal set; }
    }

    public class NSTableHeaderCell : NSTextFieldCell
    {
        public NSTableHeaderCell() { }
        public NSTableHeaderCell(IntPtr handle) : base(handle) { }
    }

    public class NSTableHeaderView : NSView
    {
        public NSTableHeaderView() { }
        public NSTableHeaderView(CGRect frameRect) : base(frameRect) { }
        public virtual NSTableView TableView { get; set; }
    }

    public class NSTableRowView : NSView
    {
        public NSTableRowView() { }
        public NSTableRowView(IntPtr handle) : base(handle) { }
        public NSTableRowView(CGRect frameRect) : base(frameRect) { }

        public virtual bool Selected { get; set; }
        public virtual bool Emphasized { get; set; } = true;
        public virtual NSColor BackgroundColor { get; set; }
        public virtual void DrawBackground(CGRect dirtyRect) { }
        public virtual void DrawSelection(CGRect dirtyRect) { }
        public virtual void DrawSeparator(CGRect dirtyRect) { }
        public virtual void PrepareForReuse() { }

        internal NSView[] Cells = new NSView[0];
        public virtual NSView ViewAtColumn(nint column) => column >= 0 && column < Cells.Length ? Cells[(int)column] : null;
    }


    public class NSTableCellView : NSView
    {
        public NSTableCellView() { }
        public NSTableCellView(IntPtr handle) : base(handle) { }
        public NSTableCellView(CGRect frameRect) : base(frameRect) { }

        public virtual NSBackgroundStyle BackgroundStyle { get; set; }
        public virtual NSObject ObjectValue { get; set; }
    }

    public class NSTableView : NSControl
    {
        // Cell views a nib would provide for an identifier: identifier -> registered class name.
        public static Dictionary<string, string> NibViews { get; } = new Dictionary<string, string>();

        readonly List<NSTableColumn> columns = new List<NSTableColumn>();
        readonly Dictionary<string, Stack<NSView>> reusePool = new Dictionary<string, Stack<NSView>>();
        internal readonly List<NSTableRowView> rows = new List<NSTableRowView>();
        readonly SortedSet<nint> selected = new SortedSet<nint>();
        NSTableHeaderView headerView = new NSTableHeaderView();

        public NSTableView() { }
        public NSTableView(CGRect frameRect) : base(frameRect) { }
        public NSTableView(IntPtr handle) : base(handle) { }
        public NSTableView(NSCoder coder) : base(coder) { }

        public virtual NSObject WeakDataSource { get; set; }
        public virtual NSObject WeakDelegate { get; set; }
        public virtual INSTableViewDataSource DataSource { get => WeakDataSource as INSTableViewDataSource; set => WeakDataSource = value as NSObject; }
        public virtual INSTableViewDelegate Delegate { get => WeakDelegate as INSTableViewDelegate; set => WeakDelegate = value as NSObject; }
        public virtual NSTableHeaderView HeaderView { get => headerView; set => headerView = value; }
        public virtual nfloat RowHeight { get; set; } = 17;
        public virtual CGSize IntercellSpacing { get; set; } = new CGSize(3, 2);
        public virtual bool AllowsColumnReordering { get; set; } = true;
        public virtual bool AllowsColumnResizing { get; set; } = true;
        public virtual NSTableViewColumnAutoresizingStyle ColumnAutoresizingStyle { get; set; }
        public virtual NSTableViewGridStyle GridStyleMask { get; set; }
        public virtual NSColor GridColor { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual NSTableViewStyle Style { get; set; }
        public virtual NSSortDescriptor[] SortDescriptors { get; set; } = new NSSortDescriptor[0];
        public virtual nint ColumnCount => columns.Count;
        public virtual nint RowCount => rows.Count;
        public virtual nint SelectedRow => selected.Count == 0 ? -1 : selected.Min;
        public virtual nint ClickedRow { get; private set; } = -1;
        public virtual nint ClickedColumn { get; private set; } = -1;

        public virtual void AddColumn(NSTableColumn tableColumn)
        {
            columns.Add(tableColumn);
            tableColumn.TableView = this;
        }

        /// <summary>
        /// Both methods are empty in this stub, so column widths never change. AppKit resizes the
        /// last column to fill the table's width in SizeLastColumnToFit and fits the columns to the
        /// table in SizeToFit.
        /// </summary>
        public virtual void SizeLastColumnToFit() { }
        public virtual void SizeToFit() { }

        // A recycled view with this identifier, else one the "nib" provides (NibViews), else null.
        public virtual NSView MakeView(string identifier, NSObject owner)
        {
            // The owner argument is ignored here. AppKit makes it the File's Owner of the nib it
            // loads a new view from.
            if (identifier != null && reusePool.TryGetValue(identifier, out Stack<NSView> pool) && pool.Count > 0)
            {
                NSView reused = pool.Pop();
                (reused as NSTableRowView)?.PrepareForReuse();
                return reused;
            }

            if (identifier != null && NibViews.TryGetValue(identifier, out string className) && NibLoader.Create(className) is NSView made)
            {
                made.Identifier = identifier;
                return made;
            }

            return null;
        }


        // Asks the data source for the row count, then the delegate for every row's views.
        public virtual void ReloadData()
        {
            Recycle();
            nint count = RowCountFromSource();
            // Views are made for every row at once. AppKit asks the delegate only for rows in the
            // visible area, so delegate calls happen here for rows AppKit would not yet have
            // created.
            for (nint r = 0; r < count; r++)
            {
                rows.Add(MakeRow(r, RowItem(r)));
            }

            selected.RemoveWhere(i => i >= count);
        }


        internal virtual nint RowCountFromSource() => (nint)(Ask(WeakDataSource, "numberOfRowsInTableView:", this) as nint? ?? 0);
        internal virtual NSObject RowItem(nint row) => null;

        void Recycle()
        {
            foreach (NSTableRowView row in rows)
            {
                foreach (NSView cell in row.Cells.Where(c => c != null))
                {
                    cell.RemoveFromSuperview();
                    Pool(cell);
                }

                row.Cells = new NSView[0];
                row.RemoveFromSuperview();
                Pool(row);
            }

            rows.Clear();
        }

        void Pool(NSView v)
        {
            if (v.Identifier == null)
            {
                return;
            }

            if (!reusePool.TryGetValue(v.Identifier, out Stack<NSView> pool))
            {
                reusePool[v.Identifier] = pool = new Stack<NSView>();
            }

            pool.Push(v);
        }

        NSTableRowView MakeRow(nint r, NSObject item)
        {
            NSObject d = WeakDelegate;
            object height = this is NSOutlineView ? Ask(d, "outlineView:heightOfRowByItem:", this, item) : Ask(d, "tableView:heightOfRow:", this, r);
            nfloat h = height is nfloat f ? f : RowHeight;
            NSTableRowView rowView = (this is NSOutlineView ? Ask(d, "outlineView:rowViewForItem:", this, item) : Ask(d, "tableView:rowViewForRow:", this, r)) as NSTableRowView
                ?? new NSTableRowView();
            rowView.Frame = new CGRect(0, rows.Sum(x => (double)x.Frame.Height), Frame.Width, h);
            rowView.Selected = selected.Contains(r);
            AddSubview(rowView);

            var cells = new NSView[columns.Count];
            for (int c = 0; c < columns.Count; c++)
            {
                NSTableColumn column = columns[c];
                if (column.Hidden)
                {
                    continue;
                }

                NSObject value = this is NSOutlineView
                    ? Ask(WeakDataSource, "outlineView:objectValueForTableColumn:byItem:", this, column, item) as NSObject
                    : Ask(WeakDataSource, "tableView:objectValueForTableColumn:row:", this, column, r) as NSObject;
                NSView cell = (this is NSOutlineView
                    ? Ask(d, "outlineView:viewForTableColumn:item:", this, column, item)
                    : Ask(d, "tableView:viewForTableColumn:row:", this, column, r)) as NSView;
                if (cell is NSTableCellView tcv && value != null)
                {
                    tcv.ObjectValue = value;
                }

                if (cell != null)
                {
                    rowView.AddSubview(cell);
                }

                cells[c] = cell;
            }

            rowView.Cells = cells;
            if (this is NSOutlineView)
            {
                Ask(d, "outlineView:didAddRowView:forRow:", this, rowView, r);
            }
            else
            {
                Ask(d, "tableView:didAddRowView:forRow:", this, rowView, r);
            }

            return rowView;
        }

        // Calls the [Export]ed (or overridden) method for a selector, if the object has one.
        internal static object Ask(NSObject target, string selector, params object[] args)
        {
            var sel = new Selector(selector);
            return target != null && SelectorDispatch.CanInvoke(target, sel) ? SelectorDispatch.Invoke(target, sel, args) : null;
        }

        // Selection set by code (AppKit does not consult the delegate here).
        public virtual void SelectRow(nint row, bool byExtendingSelection)
        {
            if (!byExtendingSelection)
            {
                selected.Clear();
            }

            if (row >= 0 && row < rows.Count)
            {
                selected.Add(row);
            }

            SyncRowSelection();
        }

        public virtual void DeselectRow(nint row)
        {
            selected.Remove(row);
            SyncRowSelection();
        }

        void SyncRowSelection()
        {
            for (int i = 0; i < rows.Count; i++)
            {
                rows[i].Selected = selected.Contains(i);
            }
        }

        // Plays a user's click on a row (row -1: the header of the column). The delegate may refuse the
        // selection; then the table's action is sent, as AppKit does.
        public void ClickRow(nint row, nint column)
        {
            if (!Enabled)
            {
                return;
            }

            ClickedRow = row;
            ClickedColumn = column;
            NSObject d = WeakDelegate;
            if (row >= 0 && row < rows.Count)
            {
                object ok = this is NSOutlineView ? Ask(d, "outlineView:shouldSelectItem:", this, RowItem(row)) : Ask(d, "tableView:shouldSelectRow:", this, row);
                if (!(ok is bool b) || b)
                {
                    bool changed = !(selected.Count == 1 && selected.Contains(row));
                    SelectRow(row, false);
                    if (changed)
                    {
                        NSNotification note = NSNotification.FromName(this is NSOutlineView ? "NSOutlineViewSelectionDidChangeNotification" : "NSTableViewSelectionDidChangeNotification", this);
                        Ask(d, this is NSOutlineView ? "outlineViewSelectionDidChange:" : "tableViewSelectionDidChange:", note);
                    }
                }
            }
            else if (row < 0 && column >= 0 && column < columns.Count)
            {
                // The delegate's answer is ignored and no column becomes selected, because this
                // stub keeps no column selection. AppKit's table keeps one (SelectedColumn).
                Ask(d, "tableView:shouldSelectTableColumn:", this, columns[(int)column]);
            }

            SendActionNow();
        }

        // A mouse-down no view under the mouse took: the table tracks the mouse until it is released (no view
        // gets the mouse-up) and clicks the row and column the click landed in.
        public override void MouseDown(NSEvent theEvent)
        {
            theEvent.Tracked = true;
            NSView cell = theEvent.Hit;
            while (cell != null && !rows.Any(r => r.Cells.Contains(cell)))
            {
                cell = cell.Superview;
            }

            NSTableRowView row = rows.FirstOrDefault(r => r.Cells.Contains(cell));
            ClickRow(row == null ? -1 : rows.IndexOf(row), row == null ? -1 : Array.IndexOf(row.Cells, cell));
        }
    }

    // Only the rows of expanded items are visible; ExpandItem asks outlineView:shouldExpandItem: first.
    public class NSOutlineView : NSTableView
    {
        readonly HashSet<NSObject> expanded = new HashSet<NSObject>();
        readonly List<NSObject> visibleItems = new List<NSObject>();

        public NSOutlineView() { }
        public NSOutlineView(CGRect frameRect) : base(frameRect) { }
        public NSOutlineView(IntPtr handle) : base(handle) { }
        public NSOutlineView(NSCoder coder) : base(coder) { }

        public new INSOutlineViewDataSource DataSource { get => WeakDataSource as INSOutlineViewDataSource; set => WeakDataSource = value as NSObject; }
        public new INSOutlineViewDelegate Delegate { get => WeakDelegate as INSOutlineViewDelegate; set => WeakDelegate = value as NSObject; }

        internal override nint RowCountFromSource()
        {
            visibleItems.Clear();
            AddChildren(null);
            return visibleItems.Count;
        }

        void AddChildren(NSObject parent)
        {
            nint n = Ask(WeakDataSource, "outlineView:numberOfChildrenOfItem:", this, parent) as nint? ?? 0;
            for (nint i = 0; i < n; i++)
            {
                var child = Ask(WeakDataSource, "outlineView:child:ofItem:", this, i, parent) as NSObject;
                visibleItems.Add(child);
                if (child != null && expanded.Contains(child))
                {
                    AddChildren(child);
                }
            }
        }

        internal override NSObject RowItem(nint row) => row >= 0 && row < visibleItems.Count ? visibleItems[(int)row] : null;
        bool IsExpandable(NSObject item) => Ask(WeakDataSource, "outlineView:isItemExpandable:", this, item) is bool b && b;


        public virtual void ExpandItem(NSObject item, bool expandChildren)
        {
            if (item == null || !IsExpandable(item))
            {
                return;
            }

            if (!expanded.Contains(item))
            {
                if (Ask(WeakDelegate, "outlineView:shouldExpandItem:", this, item) is bool ok && !ok)
                {
                    return;
                }

                // No ItemWillExpand or ItemDidExpand notification is posted here, unlike AppKit,
                // which posts both around an expansion.
                expanded.Add(item);
                ReloadData();
            }

            if (expandChildren)
            {
                nint n = Ask(WeakDataSource, "outlineView:numberOfChildrenOfItem:", this, item) as nint? ?? 0;
                for (nint i = 0; i < n; i++)
                {
                    ExpandItem(Ask(WeakDataSource, "outlineView:child:ofItem:", this, i, item) as NSObject, true);
                }
            }
        }

    }
}
