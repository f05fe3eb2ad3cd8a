/*
 * Opens the diagnostics window once from the Diagnostics storyboard and brings it forward on later
 * calls. Closing the window tears down both controllers and clears both fields, so the next Show
 * builds a fresh window and view model.
 */
using AppKit;
using Foundation;
using Splat;

namespace Amazon.CloudDrive.Diagnostics
{
    public class DiagnosticsWindowService : NSObject, IDiagnosticsWindowService, INSWindowDelegate
    {
        private NSWindowController _diagnosticsWindow;
        private DiagnosticsTableViewController _diagnosticsViewController;
        
        public DiagnosticsWindowService()
        {
        }

        public void Show()
        {
            // A null field means either no window has been made yet or the previous one was
            // closed.
            if (_diagnosticsWindow == null)
            {
                var storyboard =  NSStoryboard.FromName("Diagnostics", null);
                _diagnosticsWindow = storyboard.InstantiateInitialController() as NSWindowController;
                _diagnosticsViewController = _diagnosticsWindow.ContentViewController as DiagnosticsTableViewController;
                
                // Get view model from container; it subscribes to the event streams in its constructor.
                _diagnosticsViewController.ViewModel = Locator.Current.GetService<DiagnosticViewModel>();
                
                // Show the window
                _diagnosticsWindow.ShowWindow(this);
                _diagnosticsWindow.Window.Center();
                // Becoming the window's delegate is what routes windowWillClose: to WillClose.
                _diagnosticsWindow.Window.WeakDelegate = this;
            }
            else
            {
                // A window that is already open is reused rather than loaded again.
                _diagnosticsWindow.Window.MakeKeyAndOrderFront(this);
            }
        }

        [Export("windowWillClose:")]
        public void WillClose(NSNotification notification)
        {
            notification?.Dispose();
            
            // Window is not visible, release window delegate to avoid object retention
            _diagnosticsWindow.Window.WeakDelegate = null;
            
            _diagnosticsViewController?.Dispose();
            _diagnosticsWindow?.Dispose();
            
            // Clearing the fields is what sends the next Show down the creation path again.
            _diagnosticsViewController = null;
            _diagnosticsWindow = null;
        }
    }
}
