/*
 * Storyboard-registered view controller for the diagnostics table. It exposes its view model under
 * the viewModel key and raises change notifications so bindings pick up a new one, and it disposes
 * that view model along with itself.
 */
using System;
using AppKit;
using Foundation;
using Serilog;

namespace Amazon.CloudDrive.Diagnostics
{
    [Register("DiagnosticsTableViewController")]
    public class DiagnosticsTableViewController : NSViewController
    {
        [Export("viewModel")]
        public DiagnosticViewModel ViewModel
        {
            get => _diagnosticViewModel;
            set
            {
                WillChangeValue("viewModel");
                _diagnosticViewModel = value;
                DidChangeValue("viewModel");
            }
        }

        private DiagnosticViewModel _diagnosticViewModel;

        [Outlet]
        private NSTableView tableView { get; set; }
        
        public DiagnosticsTableViewController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// The controller owns whichever view model was assigned last and releases it after the
        /// base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _diagnosticViewModel?.Dispose();
            _diagnosticViewModel = null;
        }

        private void ReleaseDesignerOutlets()
        {
            if (tableView != null)
            {
                tableView.Dispose();
                tableView = null;
            }
        }
    }
}
