// Stand-in for Apple's CoreFoundation dispatch queues (Xamarin.Mac is not available on Linux): the main queue
// is the stand-in's main loop.
using System;
using AppKit;

namespace CoreFoundation
{
    public class DispatchQueue
    {
        DispatchQueue(string label) { Label = label; }

        public static DispatchQueue MainQueue { get; } = new DispatchQueue("com.apple.main-thread");
        public string Label { get; }

        public void DispatchAsync(Action action) => MainLoop.Post(action);
    }
}
