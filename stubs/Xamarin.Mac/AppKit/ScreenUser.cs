// Stand-in for the user at the Mac's screen (Xamarin.Mac is not available on Linux and nothing is drawn here):
// while NSApplication.Main runs, each line on standard input is what the user does with the app's windows.
//   windows                 each shown window's title and the names of its visible, enabled buttons and segments
//                           (* = ticked, selected); under it its tab view's tabs (* = selected) and its editable
//                           fields and sliders with their values; then the open menu's items and the menu bar's menus
//   click <name>            waits (up to a minute) for a visible, enabled button with that name (any case) in a
//                           shown window and clicks it with the mouse on the main loop (a button that opens a menu
//                           on mouse-down opens it); a button without a title goes by its tooltip, else by the label
//                           beside it (a checkbox by its folder's name), else by its image's name; a radio cell of a
//                           matrix by its title; a segment of a segmented control by its label; buttons of one name
//                           are told apart as "<name> #2", "#3"... in order; a click (as select, tab, type) outside a
//                           shown transient popover closes it first
//   choose <title>          the item with that title of the open menu as it is then, else "not there" at once; with no
//                           menu open, of the menu bar's menus
//   choose <path>           while an open panel shows: selects that file or folder and clicks Open
//   tab <label>             selects that tab of a shown tab view
//   type <label> = <text>   types the text into the editable field with that label (the text before it) or
//                           placeholder and leaves it with Tab; a slider with that label moves to the value
//   close [<window title>]  the close button of that window; without a title the open menu is dismissed, else the
//                           key window is closed (a popover through its performClose:)
// Rows, dropped files, system events and what shows outside windows: see ScreenUser.Outside.cs.
// Told as they show: "window: <title>"; "menu: <items>" as a menu opens; "alert: <message> / <text>: <buttons>" as
// an alert runs; "panel: ..." as an open panel runs. An open menu, alert or panel waits for the user while input is
// open (its main-thread work runs meanwhile, as in AppKit's modal loop); at end of input the reader ends and they
// take today's defaults (no item, the first button, OK with no file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace AppKit
{
    internal static partial class ScreenUser
    {
        static int started;
        static volatile bool reading;
        static volatile NSMenu tracked;
        static NSMenuItem picked;

        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 0)
            {
                reading = true;
                new Thread(Read) { IsBackground = true, Name = "User at the screen (stand-in)" }.Start();
            }
        }

        public static void Shown(NSWindow w)
        {
            if (started != 0 && !string.IsNullOrEmpty(w.Title))
            {
                Console.WriteLine($"window: {w.Title}");
            }
        }

        // Whether a user is there to answer a modal alert, panel or menu (input is open).
        internal static bool Answers => reading;

        // A path the user gives (choose, drop): "~" is the home folder; a relative one is under the given folder.
        internal static string FullPath(string path, string folder) =>
            System.IO.Path.GetFullPath(path.StartsWith("~") ? System.Environment.GetEnvironmentVariable("HOME") + path.Substring(1) : path, folder);

        internal static void Tell(string line)
        {
            if (started != 0)
            {
                Console.WriteLine(line);
            }
        }

        // Waits for the user's answer (true) or the end of input or of the app (false); on the main thread its posted
        // work runs meanwhile.
        internal static bool Await(Func<bool> answered)
        {
            Func<bool> ended = () => answered() || !reading;
            if (MainLoop.IsMainThread)
            {
                MainLoop.RunModal(ended);
            }
            else
            {
                while (!ended())
                {
                    Thread.Sleep(100);
                }
            }

            return answered();
        }

        // A menu the user sees open: its items are told (again when the app changes them while it is open) and the
        // user chooses one (null: dismissed or no user).
        internal static NSMenuItem Track(NSMenu menu)
        {
            if (!reading)
            {
                return null;
            }

            picked = null;
            tracked = menu;
            string told = null;
            Await(() =>
            {
                if (tracked == menu && Items(menu) is var now && now != told)
                {
                    Console.WriteLine($"menu: {told = now}");
                }

                return tracked != menu;
            });
            if (tracked == menu)
            {
                tracked = null;
            }

            return picked;
        }

        static void Read()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                string arg = words.Length > 1 ? words[1].Trim() : null;
                switch (words.FirstOrDefault())
                {
                    case "windows":
                        MainLoop.Invoke(List);
                        break;
                    case "click" when arg != null:
                        Act($"click {arg}", () => Clickables().FirstOrDefault(c => Is(c.Name, arg)) is var c && c.Name != null
                            ? ($"{c.Name} in {Title(c.Item.Window)}", In(c.Item.Window, c.Item.Click)) : default);
                        break;
                    case "choose" when arg != null:
                        Act($"choose {arg}", () => Choice(arg), tracked != null ? 0 : 60);
                        break;
                    case "tab" when arg != null:
                        Act($"tab {arg}", () => Usable().SelectMany(w => Views(w.ContentView)).OfType<NSTabView>().Where(Tabbed)
                            .SelectMany(t => t.Items.Select(i => (View: t, Item: i))).FirstOrDefault(t => Same(t.Item.Label, arg)) is var t && t.View != null
                            ? ($"{t.Item.Label} in {Title(t.View.Window)}", In(t.View.Window, () => t.View.Select(t.Item))) : default);
                        break;
                    case "type" when arg?.Contains('=') == true:
                        string label = arg.Substring(0, arg.IndexOf('=')).Trim(), text = arg.Substring(arg.IndexOf('=') + 1).Trim();
                        Act($"type {label}", () => Fields().FirstOrDefault(f => Is(f.Name, label)) is var f && f.Name != null
                            ? ($"{f.Name} in {Title(f.Item.Window)}", In(f.Item.Window, () => Type(f.Item, text))) : default);
                        break;
                    case "close":
                        Act($"close {arg}", () => arg == null && tracked != null ? ("the menu", () => tracked = null)
                            : (arg == null ? NSApplication.SharedApplication.KeyWindow : Usable().FirstOrDefault(w => Same(w.Title, arg))) is NSWindow w
                            ? (Title(w), () => w.PerformClose(null)) : default);
                        break;
                    case null:
                        break;
                    default:
                        if (!Outside(words[0], arg))
                        {
                            Console.WriteLine("commands: windows | click <name> | choose <item or path> | tab <label> | type <label> = <text> | close [<window title>] | " + OutsideHelp);
                        }

                        break;
                }
            }

            reading = false;
        }

        // Looks on the main loop until the target shows (up to the given seconds), then acts on it there, in the same
        // step, as the user would (a modal run it starts goes on while input is read).
        static void Act(string what, Func<(string Name, Action Do)> find, int seconds = 60)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                bool found = false;
                MainLoop.Post(() =>
                {
                    (string name, Action act) = find();
                    if (found = name != null)
                    {
                        Console.WriteLine($"{what.Split(' ')[0]}: {name}");
                        act?.Invoke();
                    }
                });
                MainLoop.Invoke(() => { });
                if (found)
                {
                    return;
                }

                Thread.Sleep(250);
            }
            while (DateTime.UtcNow < end);
            Console.WriteLine($"{what.Trim()}: {(seconds > 0 ? "none showed" : "not there")}");
        }

        // A mouse-down in the window: first a transient popover outside it closes.
        static Action In(NSWindow w, Action click) => () =>
        {
            NSPopover.ClickedIn(w);
            click();
        };

        static void List()
        {
            var names = Clickables().ToLookup(c => c.Item.Window);
            NSWindow[] usable = Usable().ToArray(), shown = Shown().Where(w => w.Title != "" || names[w].Any()).ToArray();
            foreach (NSWindow w in shown)
            {
                Console.WriteLine($"{(Title(w).StartsWith('"') ? "window " : "")}{Title(w)}{(w.IsKeyWindow ? " (key)" : "")}" +
                    (usable.Contains(w) ? ": " + string.Join(", ", names[w].Select(c => $"[{c.Name}]{(c.Item.On ? "*" : "")}")) : " (blocked)"));
                if (!usable.Contains(w))
                {
                    continue;
                }

                foreach (NSTabView t in Views(w.ContentView).OfType<NSTabView>().Where(Tabbed))
                {
                    Console.WriteLine("  tabs: " + string.Join(", ", t.Items.Select(i => $"[{i.Label}]{(i == t.Selected ? "*" : "")}")));
                }

                string[] fields = Fields().Where(f => f.Item.Window == w)
                    .Select(f => $"[{f.Name} = {f.Item.StringValue}{(f.Item is NSSlider s ? $" ({s.MinValue}-{s.MaxValue})" : "")}]").ToArray();
                if (fields.Length > 0)
                {
                    Console.WriteLine("  fields: " + string.Join(", ", fields));
                }

                ListRows(w);
            }

            if (shown.Length == 0)
            {
                Console.WriteLine("no windows");
            }

            if (tracked != null)
            {
                Console.WriteLine($"menu (open): {Items(tracked)}");
            }

            NSMenuItem[] bar = NSApplication.SharedApplication.MainMenu?.Items.Where(i => i.Submenu != null).ToArray() ?? new NSMenuItem[0];
            if (bar.Length > 0)
            {
                Console.WriteLine("menu bar: " + string.Join("; ", bar.Select(i => $"{(i.Title != "" ? i.Title : "(app)")}: {Items(i.Submenu)}")));
            }
        }

        // A window by its title; one without a title by what it is (the menu-bar icon, a popover, a sheet, a panel).
        static string Title(NSWindow w) => w is NSAlertPanel a ? $"alert \"{a.Alert.MessageText}\"" : w.Title != "" ? $"\"{w.Title}\""
            : w is NSSavePanel ? "panel" : w is NSStatusBarWindow ? "status item" : w is NSPopoverWindow ? "popover"
            : w.SheetParent != null ? $"sheet of {Title(w.SheetParent)}" : "\"\"";

        static IEnumerable<NSWindow> Shown() => NSApplication.SharedApplication.Windows.Where(w => w.IsVisible);

        // The windows the user can act in: while an alert or panel runs modally only that one, else each shown window
        // that no sheet covers.
        static IEnumerable<NSWindow> Usable() =>
            NSApplication.SharedApplication.ModalDepth > 0 && Shown().LastOrDefault(w => w is NSAlertPanel || w is NSSavePanel) is NSWindow modal
                ? new[] { modal } : Shown().Where(w => w.AttachedSheet == null);

        // Names as the user tells them apart: each of a name shown more than once gets " #n", in window order.
        static IEnumerable<(string Name, T Item)> Numbered<T>(IEnumerable<(string Name, T Item)> items)
        {
            var all = items.ToArray();
            var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach ((string name, T item) in all)
            {
                int n = seen[name] = seen.GetValueOrDefault(name) + 1;
                yield return (n > 1 || all.Count(o => Same(o.Name, name)) > 1 ? $"{name} #{n}" : name, item);
            }
        }

        static bool Is(string name, string arg) => Same(name, arg) || Same(name, arg + " #1");

        // What can be clicked: buttons, the cells of button matrices (radio groups) and the segments of segmented
        // controls; On: a ticked checkbox or radio, the selected segment.
        static IEnumerable<(string Name, (NSWindow Window, bool On, Action Click) Item)> Clickables() => Numbered(Usable().SelectMany(w =>
            Views(w.ContentView).SelectMany(v =>
                v is NSButton b && b.Enabled && !string.IsNullOrEmpty(Name(b)) ? new[] { (Name(b), (w, b.Cell.Toggles && b.State == NSCellStateValue.On, (Action)(() => Press(b)))) }
                : v is NSMatrix m && m.Enabled ? m.Cells.OfType<NSButtonCell>().Where(c => c.Enabled && c.Title != "")
                    .Select(c => (c.Title, (w, c.State == NSCellStateValue.On, (Action)(() => c.PerformClick(m)))))
                : v is NSSegmentedControl s && s.Enabled ? Enumerable.Range(0, (int)s.SegmentCount).Where(i => !string.IsNullOrEmpty(s.GetLabel(i)))
                    .Select(i => (s.GetLabel(i), (w, s.SelectedSegment == i, (Action)(() => s.ClickSegment(i)))))
                : Enumerable.Empty<(string, (NSWindow, bool, Action))>())));

        static IEnumerable<NSView> Views(NSView v) =>
            v.Hidden ? Enumerable.Empty<NSView>() : new[] { v }.Concat(v.Subviews.SelectMany(Views));

        static string Name(NSButton b) =>
            !string.IsNullOrEmpty(b.Title) ? b.Title : !string.IsNullOrEmpty(b.ToolTip) ? b.ToolTip :
            b.Superview?.Subviews.OfType<NSTextField>().Select(t => t.StringValue).FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? b.Image?.Name;

        // A click as the mouse gives it: the pointer enters the button's tracking areas, presses, releases (unless
        // the button tracked the press itself, as NSButton does, and clicked) and leaves.
        static void Press(NSButton b)
        {
            b.UpdateTrackingAreas();
            NSTrackingArea[] hover = b.TrackingAreas().Where(a => a.Options.HasFlag(NSTrackingAreaOptions.MouseEnteredAndExited) && a.Owner is NSResponder).ToArray();
            foreach (NSTrackingArea a in hover)
            {
                ((NSResponder)a.Owner).MouseEntered(new NSEvent { Type = NSEventType.MouseEntered, TrackingArea = a });
            }

            var down = new NSEvent { Type = NSEventType.LeftMouseDown };
            b.MouseDown(down);
            if (!down.Tracked)
            {
                b.MouseUp(new NSEvent { Type = NSEventType.LeftMouseUp });
            }

            foreach (NSTrackingArea a in hover)
            {
                ((NSResponder)a.Owner).MouseExited(new NSEvent { Type = NSEventType.MouseExited, TrackingArea = a });
            }
        }

        static string Items(NSMenu m) => string.Join(", ", Visible(m).Select(i => $"[{i.Title}]"));

        static IEnumerable<NSMenuItem> Visible(NSMenu m) => m.Items.Where(i => !i.Hidden && !i.IsSeparatorItem && i.Enabled && i.Title != "");

        // The open menu's item; else, while an open panel shows, the file or folder; else a menu bar menu's item.
        static (string Name, Action Do) Choice(string arg)
        {
            if (tracked is NSMenu open)
            {
                return Visible(open).FirstOrDefault(i => Same(i.Title, arg)) is NSMenuItem item ? (item.Title, () =>
                {
                    picked = item;
                    tracked = null;
                }) : default;
            }

            if (Shown().OfType<NSSavePanel>().LastOrDefault() is NSSavePanel panel)
            {
                return (arg, () =>
                {
                    if (panel.Choose(arg) is string refused)
                    {
                        Console.WriteLine($"choose: {arg} refused: {refused}");
                    }
                });
            }

            return (NSApplication.SharedApplication.MainMenu?.Items ?? new NSMenuItem[0]).Select(i => i.Submenu).Where(s => s != null)
                .SelectMany(s => Visible(s).Select(i => (Menu: s, Item: i))).FirstOrDefault(x => Same(x.Item.Title, arg)) is var bar && bar.Item != null
                ? (bar.Item.Title, () =>
                {
                    bar.Menu.Open();
                    bar.Menu.Close();
                    bar.Item.PerformClick();
                }) : default;
        }

        // A tab view that shows its tabs (not one the app switches itself).
        static bool Tabbed(NSTabView t) => (ulong)t.TabViewType < (ulong)NSTabViewType.NSNoTabsBezelBorder;

        // Editable text fields and sliders, each by its placeholder or the label just before it.
        static IEnumerable<(string Name, NSControl Item)> Fields() => Numbered(Usable().SelectMany(w => Views(w.ContentView)).OfType<NSControl>()
            .Where(c => c.Enabled && (c is NSTextField { Editable: true } || c is NSSlider))
            .Select(c => (Name: c is NSTextField { PlaceholderString: { Length: > 0 } p } ? p : c.Superview?.Subviews.TakeWhile(v => v != c).OfType<NSTextField>()
                .LastOrDefault(t => !t.Editable && !string.IsNullOrEmpty(t.StringValue))?.StringValue, Item: c))
            .Where(f => f.Name != null));

        // Typing: a click into the field, the text replacing its value (text-change notifications), then Tab ends the
        // editing; the field's value is told after, as the app may have changed it. A slider moves to the value.
        static void Type(NSControl field, string text)
        {
            if (field is NSSlider s)
            {
                double v = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : s.DoubleValue;
                double step = s.AllowsTickMarkValuesOnly && s.TickMarksCount > 1 ? (s.MaxValue - s.MinValue) / (s.TickMarksCount - 1) : 0;
                s.DoubleValue = step > 0 ? s.MinValue + Math.Round((v - s.MinValue) / step) * step : v;
                s.SendActionNow();
            }
            else if (field is NSTextField t)
            {
                t.Window?.MakeFirstResponder(t);
                t.TypeText(text);
                t.EndEditing(false);
            }

            Console.WriteLine($"  reads: {field.StringValue}");
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
