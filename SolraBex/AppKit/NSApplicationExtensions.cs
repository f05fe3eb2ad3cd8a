/*
 * Controls whether the app shows a dock icon by switching NSApplication's activation policy.
 * HideDockIfNoWindowsVisible waits one short timer tick and counts the visible windows whose class
 * is not in IgnoredWindowTypesForDockIcon. It drops to the Accessory policy only when that count
 * is zero. ShowDockIcon restores the Regular policy and brings the app to the front, while
 * GetStatusBarWindow returns the window of class NSStatusBarWindow and throws if there is none.
 */
using Foundation;
using System;
using System.Linq;

namespace AppKit
{
    public static class NSApplicationExtensions
    {
        /// <summary>
        /// Class names of system-owned windows that can be visible without the user having a window
        /// open. Each is matched exactly against a window's Objective-C class name.
        /// </summary>
        private static readonly string[] IgnoredWindowTypesForDockIcon =
        {
            "NSStatusBarWindow",
            "WebTextInputPanel",
            "NSToolTipPanel",
            "_NSPopoverWindow"
        };

        public static void HideDockIfNoWindowsVisible(this NSApplication app)
        {
            if(app == null)
            {
                throw new ArgumentNullException("app", "[NullGuard] app is null.");
            }

            // NOTE:
            // Visibility of windows do not change until the next apploop iteration - this delay is necessary
            NSTimer.CreateScheduledTimer(0.1, t =>
            {
                var activeWindow = NSApplication.SharedApplication.Windows
                    .Count(x => x.IsVisible && !IgnoredWindowTypesForDockIcon.Contains(x.Class.Name));

                if(activeWindow < 1)
                {
                    // Accessory removes the dock icon, and a later ShowDockIcon call undoes this.
                    app.ActivationPolicy = NSApplicationActivationPolicy.Accessory;
                }
            });
        }

        public static NSWindow GetStatusBarWindow(this NSApplication app)
        {
            if(app == null)
            {
                throw new ArgumentNullException("app", "[NullGuard] app is null.");
            }

            return NSApplication.SharedApplication.Windows
                       .FirstOrDefault(x => x.Class.Name == "NSStatusBarWindow") ?? throw new InvalidOperationException("[NullGuard] Return value of method 'AppKit.NSWindow AppKit.NSApplicationExtensions::GetStatusBarWindow(AppKit.NSApplication)' is null.");
        }

        public static void ShowDockIcon(this NSApplication app)
        {
            if(app == null)
            {
                throw new ArgumentNullException("app", "[NullGuard] app is null.");
            }

            app.ActivationPolicy = NSApplicationActivationPolicy.Regular;
            app.ActivateIgnoringOtherApps(true);
        }
    }
}
