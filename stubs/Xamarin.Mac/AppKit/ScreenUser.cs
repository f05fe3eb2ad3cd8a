// Stand-in for the user at the Mac's screen (Xamarin.Mac is not available on Linux and nothing is drawn here):
// while NSApplication.Main runs, each line on standard input is what the user does with the app's windows.
//   windows                 each shown window's title and the titles of its visible, enabled buttons
//   click <title>           waits (up to a minute) for a visible, enabled button with that title (any case) in a
//                           shown window and clicks it on the main loop; a button without a title goes by its
//                           tooltip, else by the label beside it (a checkbox by its folder's name)
//   close [<window title>]  the close button of that window, else of the key window
// Rows, dropped files, system events and what shows outside windows: see ScreenUser.Outside.cs.
// A shown window is told as "window: <title>". End of input ends the reader; nothing else changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AppKit
{
    internal static partial class ScreenUser
    {
        static int started;

        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 0)
            {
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
                        MainLoop.Invoke(() =>
                        {
                            NSWindow[] shown = Shown().Where(w => w.Title != "" || Buttons(w).Any()).ToArray();
                            foreach (NSWindow w in shown)
                            {
                                Console.WriteLine($"window \"{w.Title}\"{(w.IsKeyWindow ? " (key)" : "")}: " +
                                    string.Join(", ", Buttons(w).Select(b => $"[{Name(b)}]")));
                                ListRows(w);
                            }

                            if (shown.Length == 0)
                            {
                                Console.WriteLine("no windows");
                            }
                        });
                        break;
                    case "click" when arg != null:
                        Act($"click {arg}", () => Shown().SelectMany(Buttons).FirstOrDefault(b => Same(Name(b), arg)) is NSButton b
                            ? ($"{Name(b)} in \"{b.Window?.Title}\"", () => b.PerformClick(null)) : default);
                        break;
                    case "close":
                        Act($"close {arg}", () => (arg == null ? NSApplication.SharedApplication.KeyWindow : Shown().FirstOrDefault(w => Same(w.Title, arg))) is NSWindow w
                            ? ($"\"{w.Title}\"", () => w.PerformClose(null)) : default);
                        break;
                    case null:
                        break;
                    default:
                        if (!Outside(words[0], arg))
                        {
                            Console.WriteLine("commands: windows | click <button title> | close [<window title>] | " + OutsideHelp);
                        }

                        break;
                }
            }
        }

        // Looks on the main loop until the target shows (up to a minute), then acts there as the user would.
        static void Act(string what, Func<(string Name, Action Do)> find)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            do
            {
                string found = null;
                MainLoop.Invoke(() => found = find().Name);
                if (found != null)
                {
                    MainLoop.Post(() => find().Do?.Invoke());
                    MainLoop.Invoke(() => { });
                    Console.WriteLine($"{what.Split(' ')[0]}: {found}");
                    return;
                }

                Thread.Sleep(250);
            }
            while (DateTime.UtcNow < end);
            Console.WriteLine($"{what.Trim()}: none showed");
        }

        static IEnumerable<NSWindow> Shown() => NSApplication.SharedApplication.Windows.Where(w => w.IsVisible);

        static IEnumerable<NSButton> Buttons(NSWindow w) =>
            Views(w.ContentView).OfType<NSButton>().Where(b => b.Enabled && !string.IsNullOrEmpty(Name(b)));

        static IEnumerable<NSView> Views(NSView v) =>
            v.Hidden ? Enumerable.Empty<NSView>() : new[] { v }.Concat(v.Subviews.SelectMany(Views));

        static string Name(NSButton b) =>
            !string.IsNullOrEmpty(b.Title) ? b.Title : !string.IsNullOrEmpty(b.ToolTip) ? b.ToolTip :
            b.Superview?.Subviews.OfType<NSTextField>().Select(t => t.StringValue).FirstOrDefault(s => !string.IsNullOrEmpty(s));

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
