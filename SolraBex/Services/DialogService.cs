/*
 * Native macOS dialog service built on open panels and NSAlert. Every alert method runs its alert
 * on the main thread and reports the outcome through a TaskCompletionSource. File selection and
 * file-and-folder selection run their panels directly on the calling thread. Folder selection runs
 * on the main thread, and the caller waits for its result. When a parent path and a restricted
 * list are both given, folder selection attaches OpenPanelValidationDelegate. Crash and assert
 * alerts can copy a formatted report to the general pasteboard, and their help button opens a
 * fixed issue-report page.
 */
using JetBrains.Annotations;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ObjCRuntime;
using Splat;
using IAppShutdown = Amazon.CloudDrive.IAppShutdown;

namespace Amazon.CloudDrive.Services
{
    using static Amazon.CloudDrive.App;

    public class DialogService : NSObject, IDialogService
    {
        /// <summary>
        /// NSAlert reports its first-added button as First. An alert with no added buttons gets a
        /// single default OK button, which is reported the same way, and ShowWarning relies on
        /// that.
        /// </summary>
        private const int AlertDefaultResponse = (int)NSAlertButtonReturn.First; //System control id only works for 10.12 and later for Mac OS

        /// <summary>
        /// Opened by the help button of both crash and assert alerts.
        /// </summary>
        private const string CrashReportUrl = "https://issues.example/secure/CreateIssue.jspa?pid=13400&issuetype=1&customfield_12311=12702";

        /// <summary>
        /// Window-handle ownership has no meaning on this platform, so any call throws.
        /// </summary>
        public void SetOwner(IntPtr hwnd)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The panel runs modally on the caller's thread. The method returns the chosen file paths,
        /// or null when the user cancels.
        /// </summary>
        public IReadOnlyCollection<string> ShowFileSelectionDialog(string title, bool multiselect = true)
        {
            NSOpenPanel openPanel = new NSOpenPanel
            {
                AllowsMultipleSelection = multiselect,
                CanChooseDirectories = false,
                CanChooseFiles = true
            };

            nint result = openPanel.RunModal();

            return result != (int)NSModalResponse.OK
                ? null
                : openPanel.Urls.Select(url => url.Path).ToArray();
        }

        [CanBeNull]
        public IReadOnlyCollection<string> ShowFolderSelectionDialog(
            string title,
            string parentPath = null,
            IReadOnlyCollection<string> restrictedFolders = null,
            string restrictedFoldersErrorMessage = null,
            bool multiselect = true)
        {
            // InvokeOnMainThread waits for the action to finish, so tcs already holds the outcome
            // when Result is read, and the caller stays blocked until the panel closes.
            var tcs = new TaskCompletionSource<IReadOnlyCollection<string>>();
            InvokeOnMainThread(() =>
            {
                NSOpenPanel openPanel = new NSOpenPanel
                {
                    AllowsMultipleSelection = multiselect,
                    CanChooseDirectories = true,
                    CanChooseFiles = false,
                    CanCreateDirectories = true,
                };

                // When a parent path is given, the panel opens in that folder.
                if (parentPath != null)
                {
                    openPanel.Directory = parentPath;
                }

                // Validation needs both the parent and the restricted list. If either is missing,
                // the panel accepts any folder.
                if (parentPath != null && restrictedFolders != null)
                {
                    openPanel.Delegate =
                        new OpenPanelValidationDelegate(parentPath, restrictedFolders, restrictedFoldersErrorMessage);
                }

                nint result = openPanel.RunModal();

                // Cancel gives null, not an empty collection, so callers must test for null.
                if(result != (int)NSModalResponse.OK) {
                    tcs.SetResult(null);
                    return;
                }

                var selectedPaths = openPanel.Urls.Select(url => url.Path).ToArray();
                tcs.SetResult(selectedPaths);
                return;
            });

            return tcs.Task.Result;
        }

        public IReadOnlyCollection<string> ShowFileAndFolderSelectionDialog(string title, bool multiselect = true)
        {
            NSOpenPanel openPanel = new NSOpenPanel
            {
                AllowsMultipleSelection = multiselect,
                CanChooseDirectories = true,
                CanChooseFiles = true,
            };

            nint result = openPanel.RunModal();

            return result != (int)NSModalResponse.OK
                ? null
                : openPanel.Urls.Select(url => url.Path).ToArray();
        }

        /// <summary>
        /// The result is true only when the alert's first button (the default OK) dismisses it.
        /// Because the main-thread call waits, the task is already complete when it is returned.
        /// </summary>
        public Task<bool> ShowWarning(string message, string information)
        {
            var tcs = new TaskCompletionSource<bool>();
            InvokeOnMainThread(() =>
            {
                using (var alert = new NSAlert())
                {
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.MessageText = message;
                    alert.InformativeText = information;
                    var result = alert.RunModal();
                    tcs.SetResult(result == AlertDefaultResponse);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// The alert is queued on the main thread without waiting, so the returned task completes
        /// later. The first button maps to PositiveActionClicked and the second to
        /// NegativeActionClicked. Missing titles fall back to localized OK and Cancel.
        /// </summary>
        public Task<DialogResult> ShowModalDialog(string message, string information, [CanBeNull] string firstButtonTitle = null,
            [CanBeNull] string secondButtonTitle = null, bool closeable = false)
        {
            var tcs = new TaskCompletionSource<DialogResult>();
            firstButtonTitle = firstButtonTitle ?? Strings.clouddrive_desktop_preferences_okButton;
            secondButtonTitle = secondButtonTitle ?? Strings.clouddrive_desktop_cancel;

            BeginInvokeOnMainThread(() =>
            {
                using (var alert = new NSAlert())
                using (var panel = alert.Window)
                {
                    // Adds a close box to the alert window. The observer, limited to this window,
                    // makes RunModal return when the window closes.
                    if (closeable)
                    {
                        panel.StyleMask |= NSWindowStyle.Closable;

                        //Unless this is done, dispose called gets called before the alert window destroyed
                        NSObject observer = null;
                        // observer is declared before it is assigned so the handler can capture it
                        // and unregister itself on the first close.
                        observer = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, o =>
                        {
                            NSNotificationCenter.DefaultCenter.RemoveObserver(observer);
                            o?.Dispose();
                            NSApplication.SharedApplication.AbortModal();

                        }, panel);
                    }

                    // Buttons are added in this order, so the first title is the First return and
                    // the second title is the Second return.
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.MessageText = message;
                    alert.InformativeText = information;
                    alert.AddButton(firstButtonTitle);
                    alert.AddButton(secondButtonTitle);
                    var result = alert.RunModal();

                    if (result == (int)NSAlertButtonReturn.First)
                    {
                        tcs.SetResult(DialogResult.PositiveActionClicked);
                    }
                    else if (result == (int)NSAlertButtonReturn.Second)
                    {
                        tcs.SetResult(DialogResult.NegativeActionClicked);
                    }

                    return;
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Single-button variant of ShowModalDialog, queued on the main thread without waiting. The
        /// icon picks the alert style, and pressing the button sets PositiveActionClicked.
        /// </summary>
        public Task<DialogResult> ShowModalPrompt(string message, string information, [CanBeNull] string positiveButtonTitle = null,
            bool closeable = false, DialogIcon icon = DialogIcon.Information)
        {
            var tcs = new TaskCompletionSource<DialogResult>();
            positiveButtonTitle = positiveButtonTitle ?? Strings.clouddrive_desktop_preferences_okButton;

            BeginInvokeOnMainThread(() =>
            {
                using (var alert = new NSAlert())
                {
                    if (closeable)
                    {
                        alert.Window.StyleMask |= NSWindowStyle.Closable;
                    }

                    alert.AlertStyle = GetAlertStyle(icon);
                    alert.MessageText = message;
                    alert.InformativeText = information;
                    alert.AddButton(positiveButtonTitle);

                    // Closing the alert window aborts the modal session, so RunModal returns.
                    NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, o =>
                    {
                        NSNotificationCenter.DefaultCenter.RemoveObserver(this);
                        o?.Dispose();
                        NSApplication.SharedApplication.AbortModal();
                    }, alert.Window);

                    var result = alert.RunModal();

                    if (result == (int)NSAlertButtonReturn.First)
                    {
                        tcs.SetResult(DialogResult.PositiveActionClicked);
                    }
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Information maps to Informational and Error maps to Critical. Any other icon falls back
        /// to Warning.
        /// </summary>
        NSAlertStyle GetAlertStyle(DialogIcon icon)
        {
            switch (icon)
            {
                case DialogIcon.Information:
                    return NSAlertStyle.Informational;
                case DialogIcon.Error:
                    return NSAlertStyle.Critical;
                default:
                    return NSAlertStyle.Warning;
            }
        }

        /// <summary>
        /// Null callbacks become no-ops so each can be invoked without checks. The alert runs
        /// synchronously on the main thread, and the task always completes with true once the alert
        /// closes.
        /// </summary>
        public Task ShowModalDialogWithSuppressionCheckbox(string warningText, string extraInformation,
            Action suppressionCheckboxAction = null, Action positiveButtonClicked = null, Action negativeButtonClicked = null,
            string positiveButtonTitle = null,
            string negativeButtonTitle = null)
        {
            suppressionCheckboxAction = suppressionCheckboxAction ?? (() => {});
            positiveButtonClicked = positiveButtonClicked ?? (() => { });
            negativeButtonClicked = negativeButtonClicked ?? (() => { });

            var tcs = new TaskCompletionSource<bool>();
            positiveButtonTitle = positiveButtonTitle ?? Strings.clouddrive_desktop_preferences_okButton;
            negativeButtonTitle = negativeButtonTitle ?? Strings.clouddrive_desktop_cancel;

            InvokeOnMainThread(() =>
            {
                using (var alert = new NSAlert())
                {
                    alert.AlertStyle = NSAlertStyle.Warning;
                    alert.MessageText = warningText;
                    alert.InformativeText = extraInformation;
                    alert.ShowsSuppressionButton = true;
                    alert.AddButton(positiveButtonTitle);
                    alert.AddButton(negativeButtonTitle);
                    var result = alert.RunModal();
                    // The button callback runs inside the main-thread action, before the
                    // suppression callback.
                    if (result == (int)NSAlertButtonReturn.First)
                    {
                        positiveButtonClicked();
                    }
                    else if (result == (int)NSAlertButtonReturn.Second)
                    {
                        negativeButtonClicked();
                    }

                    // The checkbox is checked after the button handling, whichever button was
                    // pressed. If it is ticked, the caller gets both the button callback and the
                    // suppression callback.
                    if (alert.SuppressionButton.State == NSCellStateValue.On)
                    {
                        suppressionCheckboxAction();
                    }

                    tcs.SetResult(true);
                }
            });
            return tcs.Task;
        }

        public Task ShowCrash(string crashDescriptor, string crashType, string crashArtifact, [CanBeNull] string contentType)
        {
            var tcs = new TaskCompletionSource<bool>();

            InvokeOnMainThread(() =>
            {
                using (var alert = new NSAlert())
                {
                    alert.AlertStyle = NSAlertStyle.Critical;
                    // The help button calls the local HandleHelpRequest below, which opens
                    // CrashReportUrl.
                    alert.ShowsHelp = true;
                    alert.ShowHelp += HandleHelpRequest;
                    alert.MessageText = "The application has performed an illegal action. This action has been logged and reported.";
                    alert.InformativeText = "Please click the Copy Error button below and paste into an email to the dev team to review.";
                    alert.AddButton("Ok");

                    var copyButton = alert.AddButton("Copy Error");

                    var result = alert.RunModal();

                    // NSAlert sets each button's Tag to the return code it reports. Comparing with
                    // copyButton.Tag therefore detects Copy Error without hard-coding its
                    // position.
                    if (result == copyButton.Tag)
                    {
                        // The report lists the crash fields, app and OS details, and a dashboard
                        // link built from device type, crash type and descriptor, followed by the
                        // raw artifact.
                        var systemInfo = $@"---------------------------
CrashDescriptor: {crashDescriptor}
CrashType: {crashType}
Version: {Info.Version}
OsBuildNumber: {Environment.OS}
DotNet: {Environment.DotNet}
User: {Environment.OSUserName}
ContentType: {contentType}
Link: https://crashboard.example/crashboard/?dtype={Info.DeviceTypeId}&ctype={crashType}&cdesc={crashDescriptor}
---------------------------
{crashArtifact}";
                        // The general pasteboard takes ownership of the declared string type
                        // before the text is written to it.
                        var type = new string[] { NSPasteboard.NSStringType };
                        NSPasteboard.GeneralPasteboard.DeclareTypes(type, this);
                        NSPasteboard.GeneralPasteboard.SetStringForType(systemInfo, type[0]);
                    }

                    // The result is set whichever button was pressed, so the task completes as
                    // soon as the alert closes.
                    tcs.SetResult(true);

                    bool HandleHelpRequest(NSAlert _)
                    {
                        return NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(CrashReportUrl));
                    }
                }
            });

            return tcs.Task;
        }

        public Task ShowTraceFail(string message, string detailMessage, string stackTrace)
        {
            var tcs = new TaskCompletionSource<bool>();

            InvokeOnMainThread(() =>
            {
                using (var alert = new NSAlert())
                {
                    alert.AlertStyle = NSAlertStyle.Critical;
                    alert.ShowsHelp = true;
                    alert.ShowHelp += HandleHelpRequest;
                    // Without a detail message, the title reads "Assert Fail" and message becomes
                    // the body. With one, message is the title and detailMessage is the body.
                    alert.MessageText = detailMessage == null ? "Assert Fail" : message;
                    alert.InformativeText = detailMessage ?? message;
                    alert.AddButton("Continue");

                    // Continue only closes the alert. This second button copies the report and
                    // then ends the app.
                    var copyButton = alert.AddButton("Copy Error & Kill App");

                    var result = alert.RunModal();

                    if (result == copyButton.Tag)
                    {
                        var systemInfo = $@"--------------------------
Type: Assert Fail
Version: {Info.Version}
OS: {Environment.OS}
DotNet: {Environment.DotNet}
User: {Environment.OSUserName}
---------------------------
{message}
{detailMessage}
{stackTrace}";
                        var type = new[] {NSPasteboard.NSStringType};
                        NSPasteboard.GeneralPasteboard.DeclareTypes(type, this);
                        NSPasteboard.GeneralPasteboard.SetStringForType(systemInfo, type[0]);
                        // The shutdown service is resolved from Splat's Locator at this point,
                        // only when the user chose to kill the app.
                        var shutdownService = Locator.Current.GetService<IAppShutdown>();
                        shutdownService.Kill();
                    }

                    tcs.SetResult(true);

                    bool HandleHelpRequest(NSAlert _)
                    {
                        return NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString(CrashReportUrl));
                    }
                }
            });

            return tcs.Task;
        }
    }
}
