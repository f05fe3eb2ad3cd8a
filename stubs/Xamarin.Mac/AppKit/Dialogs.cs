// Stand-in for the Apple AppKit framework (Xamarin.Mac is not available on Linux): alerts, open/save panels
// and the pasteboard. A modal run is answered by Answer when a test or a run sets it, else by the user at the
// screen (ScreenUser) while one is there, else with a default answer (first button; OK with no URLs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
    public delegate bool NSAlertPredicate(NSAlert alert);

    public class NSAlert : NSObject
    {
        readonly List<NSButton> buttons = new List<NSButton>();
        NSPanel window;

        // The user's answer to a modal alert (a button's tag, 1000 = first). Null: the first button.
        public static Func<NSAlert, nint> Answer { get; set; }

        public virtual string MessageText { get; set; } = string.Empty;
        public virtual string InformativeText { get; set; } = string.Empty;
        public virtual NSAlertStyle AlertStyle { get; set; }
        public virtual bool ShowsHelp { get; set; }
        public virtual bool ShowsSuppressionButton { get; set; }
        public virtual NSButton SuppressionButton { get; } = new NSButton { Title = "Do not show this message again" };
        public NSAlertPredicate ShowHelp { get; set; }
        public virtual NSWindow Window => window ??= new NSAlertPanel { Alert = this, StyleMask = NSWindowStyle.Titled };

        // A click on a button ends the modal run with the button's tag, as in AppKit.
        public virtual NSButton AddButton(string title)
        {
            var b = new NSButton { Title = title, Tag = (nint)(long)NSAlertButtonReturn.First + buttons.Count };
            b.Activated += (s, e) => NSApplication.SharedApplication.EndModal((NSModalResponse)(long)b.Tag);
            buttons.Add(b);
            return b;
        }

        // Shows the alert's window (its texts and buttons) modally; AbortModal (e.g. from a close observer) ends it
        // with Abort.
        public virtual nint RunModal()
        {
            if (buttons.Count == 0)
            {
                AddButton("OK");
            }

            SuppressionButton.SetButtonType(NSButtonType.Switch);
            Window.ContentView.Subviews = new[] { MessageText, InformativeText }.Where(t => t != "")
                .Select(t => new NSTextField { StringValue = t, Editable = false, Bezeled = false })
                .Concat<NSView>(buttons).Concat(ShowsSuppressionButton ? new[] { SuppressionButton } : new NSButton[0]).ToArray();
            return NSApplication.SharedApplication.RunModalSession(Window, () => Answer?.Invoke(this) ?? UserAnswer());
        }

        // The user at the screen is told the alert and clicks a button (the run ends with its tag); with no user, the
        // first button; the app quitting meanwhile ends the run with Abort.
        nint UserAnswer()
        {
            if (ScreenUser.Answers)
            {
                ScreenUser.Tell($"alert: {MessageText}{(InformativeText != "" ? " / " + InformativeText : "")}: ".Replace('\n', ' ') +
                    string.Join(", ", buttons.Select(b => $"[{b.Title}]")));
                if (!ScreenUser.Await(() => NSApplication.SharedApplication.ModalEnd.HasValue) && ScreenUser.Answers)
                {
                    return (nint)(long)NSModalResponse.Abort;
                }
            }

            return (nint)(long)NSAlertButtonReturn.First;
        }


        // The user's click on the help button.
        public bool PerformHelp() => ShowHelp?.Invoke(this) ?? false;
    }

    // An alert's window (untitled, as in AppKit); the user at the screen names it by the alert's message.
    internal class NSAlertPanel : NSPanel
    {
        internal NSAlert Alert { get; set; }
    }

    public class NSOpenSavePanelDelegate : NSObject
    {
        public virtual bool ShouldEnableUrl(NSSavePanel panel, NSUrl url) => true;
        public virtual bool ValidateUrl(NSSavePanel panel, NSUrl url, out NSError outError)
        {
            outError = null;
            return true;
        }
    }

    public class NSSavePanel : NSPanel
    {
        // The user's answer to a modal panel: sets panel.Urls and returns NSModalResponse OK (1) or Cancel (0).
        // Null: OK with no URLs.
        public static Func<NSSavePanel, nint> Answer { get; set; }


        public virtual bool CanCreateDirectories { get; set; }
        public virtual string Directory { get; set; }
        public virtual NSOpenSavePanelDelegate Delegate { get; set; }
        public virtual NSUrl[] Urls { get; set; } = new NSUrl[0];

        // Chosen URLs the delegate does not enable or validate are not accepted (the user would have to
        // choose again), so the run ends with Cancel.
        public virtual nint RunModal()
        {
            Urls = new NSUrl[0];
            return NSApplication.SharedApplication.RunModalSession(this, () =>
            {
                nint result = Answer?.Invoke(this) ?? UserAnswer();
                if (result == (nint)(long)NSModalResponse.OK && Delegate != null
                    && !Urls.All(u => Delegate.ShouldEnableUrl(this, u) && Delegate.ValidateUrl(this, u, out _)))
                {
                    Urls = new NSUrl[0];
                    return (nint)(long)NSModalResponse.Cancel;
                }

                return result;
            });
        }

        // The user at the screen is told what the panel asks for and chooses (see Choose) or clicks Cancel; with no
        // user, OK with no URLs; the app quitting meanwhile cancels.
        nint UserAnswer()
        {
            if (!ScreenUser.Answers)
            {
                return (nint)(long)NSModalResponse.OK;
            }

            var cancel = new NSButton { Title = "Cancel" };
            cancel.Activated += (s, e) => NSApplication.SharedApplication.EndModal(NSModalResponse.Cancel);
            ContentView.Subviews = new NSView[] { cancel };
            var open = this as NSOpenPanel;
            string what = open == null ? "a file to save" : open.CanChooseFiles && open.CanChooseDirectories ? "a file or folder"
                : open.CanChooseDirectories ? "a folder" : "a file";
            ScreenUser.Tell($"panel: choose {what}{(Directory != null ? $" (in {Directory})" : "")}: choose <path> | click Cancel");
            return ScreenUser.Await(() => NSApplication.SharedApplication.ModalEnd.HasValue)
                ? (nint)(long)NSApplication.SharedApplication.ModalEnd.Value : (nint)(long)NSModalResponse.Cancel;
        }

        // The user's choice while the panel runs: a file or folder it takes is selected and Open clicked (the run
        // ends with OK); otherwise the panel stays, as in AppKit, and the reason is returned.
        internal string Choose(string path)
        {
            path = ScreenUser.FullPath(path, Directory ?? System.Environment.CurrentDirectory);
            bool folder = System.IO.Directory.Exists(path);
            if (this is NSOpenPanel open && !(folder ? open.CanChooseDirectories : File.Exists(path) && open.CanChooseFiles))
            {
                return folder ? "folders can't be chosen here" : File.Exists(path) ? "files can't be chosen here" : "no such file or folder";
            }

            NSUrl url = NSUrl.FromFilename(path);
            if (Delegate != null && !Delegate.ShouldEnableUrl(this, url))
            {
                return "not selectable here";
            }

            if (Delegate != null && !Delegate.ValidateUrl(this, url, out NSError error))
            {
                return error?.LocalizedDescription ?? "refused";
            }

            Urls = new[] { url };
            NSApplication.SharedApplication.EndModal(NSModalResponse.OK);
            return null;
        }
    }

    public class NSOpenPanel : NSSavePanel
    {

        public virtual bool CanChooseFiles { get; set; } = true;
        public virtual bool CanChooseDirectories { get; set; }
        public virtual bool AllowsMultipleSelection { get; set; }
    }

    // An in-process pasteboard: what is written can be read back.
    public class NSPasteboard : NSObject
    {
        public const string NSStringType = "NSStringPboardType";
        public const string NSFilenamesType = "NSFilenamesPboardType";

        readonly Dictionary<string, NSObject> data = new Dictionary<string, NSObject>();

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        public virtual string[] Types => data.Keys.ToArray();
        // One item, or one for each file of a file-names list (a drag of files).
        public virtual NSPasteboardItem[] PasteboardItems =>
            Enumerable.Range(0, data.Count == 0 ? 0 : GetPropertyListForType(NSFilenamesType) is NSArray files ? (int)files.Count : 1)
                .Select(_ => new NSPasteboardItem()).ToArray();

        public virtual nint DeclareTypes(string[] newTypes, NSObject newOwner)
        {
            data.Clear();
            foreach (string t in newTypes ?? new string[0])
            {
                data[t] = null;
            }

            return data.Count;
        }

        public virtual bool SetStringForType(string str, string dataType)
        {
            data[dataType] = new NSString(str);
            return true;
        }

        public virtual bool SetPropertyListForType(NSObject plist, string dataType)
        {
            data[dataType] = plist;
            return true;
        }

        public virtual string GetStringForType(string dataType) => data.TryGetValue(dataType, out NSObject o) ? o?.ToString() : null;
        public virtual NSObject GetPropertyListForType(string dataType) => data.TryGetValue(dataType, out NSObject o) ? o : null;
    }

    public class NSPasteboardItem : NSObject
    {
    }
}
