// Stand-in for the Apple Foundation framework (Xamarin.Mac is not available on Linux): Apple events. There
// are no Apple events on Linux; DeliverEvent hands one to the app the way macOS would (the user at the
// screen sends reopen and get-URL events, a TERM or INT signal the quit event).
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using ObjCRuntime;

namespace Foundation
{
    public class NSAppleEventDescriptor : NSObject
    {
        readonly Dictionary<uint, NSAppleEventDescriptor> parameters = new Dictionary<uint, NSAppleEventDescriptor>();
        uint enumCode;

        public AEEventClass EventClass { get; private set; }
        public AEEventID EventID { get; private set; }
        public string StringValue { get; private set; }

        public static NSAppleEventDescriptor AppleEventWithEventClass(AEEventClass eventClass, AEEventID eventID, NSAppleEventDescriptor targetDescriptor, short returnID, int transactionID) =>
            new NSAppleEventDescriptor { EventClass = eventClass, EventID = eventID };

        public static NSAppleEventDescriptor DescriptorWithString(string str) => new NSAppleEventDescriptor { StringValue = str };
        public static NSAppleEventDescriptor DescriptorWithEnumCode(uint enumerator) => new NSAppleEventDescriptor { enumCode = enumerator };

        public NSAppleEventDescriptor ParamDescriptorForKeyword(uint keyword) => parameters.TryGetValue(keyword, out var d) ? d : null;
        public void SetParamDescriptorforKeyword(NSAppleEventDescriptor descriptor, uint keyword) => parameters[keyword] = descriptor;
        public uint EnumCodeValue() => enumCode;

        public override string Description =>
            $"<NSAppleEventDescriptor: '{Code((uint)EventClass)}'\\'{Code((uint)EventID)}'{(StringValue != null ? " \"" + StringValue + "\"" : "")}>";

        static string Code(uint c) => new string(new[] { (char)(c >> 24), (char)((c >> 16) & 0xff), (char)((c >> 8) & 0xff), (char)(c & 0xff) });
    }

    public class NSAppleEventManager : NSObject
    {
        readonly Dictionary<(AEEventClass, AEEventID), (NSObject, Selector)> handlers = new Dictionary<(AEEventClass, AEEventID), (NSObject, Selector)>();
        [ThreadStatic] static NSAppleEventDescriptor current;

        public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager();

        // The event being handled on this thread, or null.
        public NSAppleEventDescriptor CurrentAppleEvent => current;

        public void SetEventHandler(NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID)
        {
            lock (handlers)
            {
                handlers[(eventClass, eventID)] = (handler, handleEventSelector);
            }
        }

        public void RemoveEventHandler(AEEventClass eventClass, AEEventID eventID)
        {
            lock (handlers)
            {
                handlers.Remove((eventClass, eventID));
            }
        }

        // Delivers an event on the main thread: to the registered handler (by its selector), else a
        // quit event to NSApplication.Terminate and a reopen event to the application delegate's
        // ApplicationShouldHandleReopen, as AppKit's own handlers do. Returns the reply event.
        public NSAppleEventDescriptor DeliverEvent(NSAppleEventDescriptor appleEvent)
        {
            var reply = NSAppleEventDescriptor.AppleEventWithEventClass(appleEvent.EventClass, appleEvent.EventID, null, 0, 0);
            MainLoop.Invoke(() =>
            {
                (NSObject target, Selector sel) h;
                bool found;
                lock (handlers)
                {
                    found = handlers.TryGetValue((appleEvent.EventClass, appleEvent.EventID), out h);
                }

                NSAppleEventDescriptor previous = current;
                current = appleEvent;
                try
                {
                    if (found)
                    {
                        SelectorDispatch.Invoke(h.target, h.sel, appleEvent, reply);
                    }
                    else if (appleEvent.EventClass == AEEventClass.Core && appleEvent.EventID == AEEventID.QuitApplication)
                    {
                        NSApplication.SharedApplication.Terminate(null);
                    }
                    else if (appleEvent.EventClass == AEEventClass.Core && appleEvent.EventID == AEEventID.ReopenApplication)
                    {
                        NSApplication app = NSApplication.SharedApplication;
                        app.Delegate?.ApplicationShouldHandleReopen(app, app.Windows.Any(w => w.IsVisible));
                    }
                }
                finally
                {
                    current = previous;
                }
            });
            return reply;
        }
    }
}
