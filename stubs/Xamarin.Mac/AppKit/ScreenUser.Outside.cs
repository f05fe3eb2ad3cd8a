// Stand-in for the user at the Mac's screen (see ScreenUser.cs), beyond the windows' buttons: rows, dropped
// files, what macOS itself sends the app, and what the app shows outside its windows.
//   select <text>            waits (up to a minute) for a row of a table or outline, or an item of a collection
//                            view, showing that text (any case) in a shown window, and clicks it; the pointer
//                            stays on it (what shows on hover, as a This Day card's years, can then be clicked)
//   drop <path>              drags that file or folder (~ is the home) onto the key (else first) window's view
//                            registered for file names and drops it on the innermost such view it then shows
//   reopen                   the reopen Apple event (the Dock icon clicked, the running app launched again)
//   open <url>               the get-URL Apple event for that URL (a link with one of the app's schemes)
//   sleep | wake | poweroff  the workspace's will-sleep, did-wake and will-power-off notifications
//   mount <folder>           binds the folder at /Volumes/<its name> (mount --bind: root only), a volume as
//                            macOS mounts a drive's; the workspace posts it as mounted
//   unmount <folder>         unmounts /Volumes/<its name> and removes the mount point; posted as unmounted
//   notification <text>      clicks the action button with that title of the latest delivered desktop
//                            notification showing it, else the body of the latest one with that title
// Told as they happen: each delivered desktop notification (notification "<title>": <text> [<action button>]),
// each link, file or folder the app opens or reveals (opened:/revealed: <url or path>), each volume posted
// (volume mounted:/unmounted: <path>); `windows` lists under each window its lists' rows by their first text (a
// photo without text by its tooltip).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Foundation;

namespace AppKit
{
    internal static partial class ScreenUser
    {
        const string FileUrlType = "public.file-url";
        const string OutsideHelp = "select <row text> | drop <path> | reopen | open <url> | sleep | wake | poweroff | mount <folder> | unmount <folder> | notification <button or title>";

        public static void Delivered(NSUserNotification n) =>
            Tell($"notification \"{n.Title}\": {n.InformativeText}{(n.HasActionButton && !string.IsNullOrEmpty(n.ActionButtonTitle) ? $" [{n.ActionButtonTitle}]" : "")}");

        // The lines of ScreenUser.Read's default branch; false for a line that is none of them.
        static bool Outside(string verb, string arg)
        {
            switch (verb)
            {
                case "select" when arg != null:
                    Act($"select {arg}", () => Shown().SelectMany(Rows).FirstOrDefault(r => r.Texts.Any(t => Same(t, arg))) is var r && r.Hit != null
                        ? ($"{r.Texts[0]} in {Title(r.Hit.Window)}", In(r.Hit.Window, () => Press(r.Hit))) : default);
                    return true;
                case "drop" when arg != null:
                    string path = FullPath(arg, System.Environment.CurrentDirectory);
                    if (!File.Exists(path) && !Directory.Exists(path))
                    {
                        Console.WriteLine($"drop: {path} does not exist");
                        return true;
                    }

                    Act($"drop {path}", () => Shown().OrderByDescending(w => w.IsKeyWindow).SelectMany(w => Views(w.ContentView)).FirstOrDefault(Takes) is NSView v
                        ? ($"{path} on {Title(v.Window)}", () => Drop(v, path)) : default);
                    return true;
                case "reopen":
                    Send(NSAppleEventDescriptor.AppleEventWithEventClass(AEEventClass.Core, AEEventID.ReopenApplication, null, 0, 0));
                    return true;
                case "open" when arg != null:
                    NSAppleEventDescriptor get = NSAppleEventDescriptor.AppleEventWithEventClass(AEEventClass.Internet, AEEventID.GetUrl, null, 0, 0);
                    get.SetParamDescriptorforKeyword(NSAppleEventDescriptor.DescriptorWithString(arg), 0x2d2d2d2d); // '----', the direct object
                    Send(get);
                    return true;
                case "sleep":
                case "wake":
                case "poweroff":
                    NSWorkspace.Post(verb == "sleep" ? NSWorkspace.WillSleepNotification : verb == "wake" ? NSWorkspace.DidWakeNotification : NSWorkspace.WillPowerOffNotification);
                    Console.WriteLine($"{verb}: posted");
                    return true;
                case "mount" when arg != null:
                case "unmount" when arg != null:
                    string volume = "/Volumes/" + Path.GetFileName(Path.GetFullPath(arg).TrimEnd('/'));
                    bool mount = verb == "mount";
                    if (mount)
                    {
                        Directory.CreateDirectory(volume);
                    }

                    // The mount point stays while mounted, as in /Volumes on macOS.
                    if (Run(mount ? new[] { "mount", "--bind", Path.GetFullPath(arg), volume } : new[] { "umount", volume }) != mount)
                    {
                        Directory.Delete(volume);
                    }

                    Volumes.Look();
                    return true;
                case "notification" when arg != null:
                    NSUserNotificationCenter center = NSUserNotificationCenter.DefaultUserNotificationCenter;
                    Act($"notification {arg}", () =>
                        center.DeliveredNotifications.Reverse().FirstOrDefault(n => n.HasActionButton && Same(n.ActionButtonTitle, arg)) is NSUserNotification n
                            ? ($"[{n.ActionButtonTitle}] of \"{n.Title}\"", () => center.Activate(n, NSUserNotificationActivationType.ActionButtonClicked))
                            : center.DeliveredNotifications.Reverse().FirstOrDefault(x => Same(x.Title, arg)) is NSUserNotification m
                                ? ($"\"{m.Title}\"", () => center.Activate(m, NSUserNotificationActivationType.ContentsClicked)) : default);
                    return true;
                default:
                    return false;
            }
        }

        static void Send(NSAppleEventDescriptor appleEvent)
        {
            NSAppleEventManager.SharedAppleEventManager.DeliverEvent(appleEvent);
            Console.WriteLine($"sent: {appleEvent.Description}");
        }

        // Runs a system command, telling its error if it fails.
        static bool Run(string[] command)
        {
            var info = new ProcessStartInfo(command[0]) { RedirectStandardError = true };
            command.Skip(1).ToList().ForEach(info.ArgumentList.Add);
            using Process p = Process.Start(info);
            string error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Console.WriteLine(p.ExitCode == 0 ? $"{string.Join(" ", command)}: done" : $"{command[0]}: {error.Trim()}");
            return p.ExitCode == 0;
        }

        // Under each shown window of `windows`: its visible lists' rows.
        static void ListRows(NSWindow w)
        {
            foreach (var list in Rows(w).GroupBy(r => r.List))
            {
                Console.WriteLine("  rows: " + string.Join(", ", list.Select(r => $"[{r.Texts[0]}]{(r.Selected ? " (selected)" : "")}")));
            }
        }

        // The rows of the window's visible tables and outlines and the items of its collection views that show
        // text: the view a click on them lands in, and their texts.
        static IEnumerable<(NSView List, NSView Hit, string[] Texts, bool Selected)> Rows(NSWindow w)
        {
            foreach (NSView list in Views(w.ContentView))
            {
                IEnumerable<(NSView Hit, bool Selected)> rows = list is NSTableView t
                    ? t.rows.Select(r => (r.Cells.FirstOrDefault(c => c != null) ?? (NSView)r, r.Selected))
                    : list is NSCollectionView c
                        ? Enumerable.Range(0, (int)c.NumberOfSections)
                            .SelectMany(s => Enumerable.Range(0, (int)c.GetNumberOfItems(s)).Select(i => c.GetItem(NSIndexPath.FromItemSection(i, s))))
                            .Where(i => i?.View != null).Select(i => (i.View, i.Selected))
                        : Enumerable.Empty<(NSView, bool)>();
                foreach ((NSView hit, bool selected) in rows)
                {
                    string[] texts = Views(hit).Select(v => v is NSTextField f ? f.StringValue : (v as NSButton)?.Title).Where(s => !string.IsNullOrEmpty(s)).ToArray();
                    // An item with no text (a photo) goes by its tooltip, what the user sees pointing at it.
                    texts = texts.Length > 0 ? texts : Views(hit).Select(v => v.ToolTip?.ReplaceLineEndings(" / ")).Where(s => !string.IsNullOrEmpty(s)).ToArray();
                    if (texts.Length > 0)
                    {
                        yield return (list, hit, texts, selected);
                    }
                }
            }
        }

        // A click: the pointer comes onto the row (its views' tracking areas hear it enter, and it stays there), the
        // view under the mouse gets the mouse-down, then the mouse-up unless a view took the mouse.
        static void Press(NSView hit)
        {
            foreach (NSView v in Views(hit).ToArray())
            {
                v.UpdateTrackingAreas();
                v.TrackingAreas().Where(a => a.Options.HasFlag(NSTrackingAreaOptions.MouseEnteredAndExited)).ToList()
                    .ForEach(a => (a.Owner as NSResponder)?.MouseEntered(new NSEvent { Type = NSEventType.MouseEntered, TrackingArea = a }));
            }

            var down = new NSEvent { Type = NSEventType.LeftMouseDown, Hit = hit };
            hit.MouseDown(down);
            if (!down.Tracked)
            {
                hit.MouseUp(new NSEvent { Type = NSEventType.LeftMouseUp, Hit = hit });
            }
        }

        static bool Takes(NSView v) => v.DraggedTypes.Contains(NSPasteboard.NSFilenamesType);

        // A drag of one file or folder from the Finder: it enters the view, moves onto the innermost view taking
        // files that the view then shows, and is dropped there; every view it entered hears that it ended.
        static void Drop(NSView view, string path)
        {
            var board = new NSPasteboard();
            board.DeclareTypes(new[] { FileUrlType, NSPasteboard.NSFilenamesType }, null);
            var files = new NSMutableArray();
            files.Add(new NSString(path));
            board.SetPropertyListForType(files, NSPasteboard.NSFilenamesType);
            board.SetStringForType(NSUrl.FromFilename(path).AbsoluteString, FileUrlType);
            var drag = new NSDraggingInfo(board);
            var entered = new List<NSView> { view };
            NSDragOperation operation = view.DraggingEntered(drag);
            if (operation != NSDragOperation.None && Views(view).Skip(1).LastOrDefault(Takes) is NSView inner)
            {
                view.DraggingExited(drag);
                entered.Add(inner);
                operation = inner.DraggingEntered(drag);
            }

            bool dropped = operation != NSDragOperation.None && entered.Last().PerformDragOperation(drag);
            entered.ForEach(v => v.DraggingEnded(drag));
            if (!dropped)
            {
                Console.WriteLine($"drop: {path} refused");
            }
        }
    }
}
