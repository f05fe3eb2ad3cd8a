/*
 * Defines the row view for one folder in the selective sync outline, and the button cell for its
 * checkbox. The row holds a checkbox, a label and a disposable scope that the view controller
 * fills with that row's subscriptions. The cell makes a click move the state only to On or Off.
 */
using Foundation;
using AppKit;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    using System;
    using System.Reactive.Disposables;
    using JetBrains.Annotations;

    /// <summary>
    /// Registers the class with the Objective-C runtime under its own name, so the interface file
    /// can create it by that class name.
    /// </summary>
    [Register(nameof(SelectiveSyncTableCellView))]
    public  class SelectiveSyncTableCellView : NSView
    {
        public SelectiveSyncTableCellView (IntPtr handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public SelectiveSyncTableCellView([NotNull]
                                          NSCoder coder) : base(coder)
        {
        }

        public SelectiveSyncTableCellView()
        {

        }

        [Outlet]
        public NSButton CheckBox { get; set; }

        [Outlet]
        public NSTextField Label { get; set; }
        
        /// <summary>
        /// Owned by the view controller, which disposes the old scope and sets a new one each time
        /// the view is handed out for an item. A reused view therefore stops following the folder
        /// it showed before.
        /// </summary>
        public CompositeDisposable Scope { get; set; }
    }

    [Register(nameof(SelectiveSyncCheckBoxCell))]
    public  class SelectiveSyncCheckBoxCell : NSButtonCell
    {
        public SelectiveSyncCheckBoxCell (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public SelectiveSyncCheckBoxCell([NotNull]
                                         NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        public override nint NextState // Off goes to On, every other state goes to Off
        {
            get{
                
                // A click on Mixed or On gives Off, so a click never leaves the box in the mixed
                // state.
                if (this.State == NSCellStateValue.Off)
                {
                  return   (nint)NSCellStateValue.On;
                }

                return (nint)NSCellStateValue.Off;
                
            }
        }
    }
}
