/*
 * Reports the table's row count as the item count but never less than one. For example, 5 items
 * give 5 rows, while null or empty Data gives 1 row, which the delegate shows as a placeholder.
 */
using System;
using AppKit;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class DisplayItemsTableViewDataSource<TDisplayItem> : NSTableViewDataSource
        where TDisplayItem : IDisplayItem
    {
        public override nint GetRowCount(NSTableView tableView)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView), "[NullGuard] tableView is null.");
            }
            return (nint)Math.Max(Data?.Count ?? 0, 1);
        }

        public RangeObservableCollection<TDisplayItem> Data { get; set; }
    }
}
