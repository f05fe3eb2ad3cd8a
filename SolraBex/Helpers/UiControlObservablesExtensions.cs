/*
 * Turns AppKit control events into Rx observables so view code can compose them. Each uses
 * FromEventPattern, which attaches a handler per subscription and detaches it when that
 * subscription is disposed, so nothing is wired to the control until something subscribes.
 */
using AppKit;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.Helpers
{
    public static class UiControlObservablesExtensions
    {
        public static IObservable<Unit> AsObservable(
            this NSButton source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Sender and event arguments are dropped; subscribers learn only that the button was
            // activated.
            return Observable
                .FromEventPattern(h => source.Activated += h, h => source.Activated -= h)
                .Select(_ => Unit.Default);
        }

        public static IObservable<Unit> TextChangedAsObservable(
            this NSTextField source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Changed fires on each edit, whereas EditingEndedAsObservable below fires once when
            // editing finishes.
            return Observable
                .FromEventPattern(h => source.Changed += h, h => source.Changed -= h)
                .Select(_ => Unit.Default);
        }

        public static IObservable<Unit> EditingEndedAsObservable(
            this NSTextField source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return Observable
                .FromEventPattern(h => source.EditingEnded += h, h => source.EditingEnded -= h)
                .Select(_ => Unit.Default);
        }

        /// <summary>
        /// Same unit stream as the NSButton overload, for a button cell.
        /// </summary>
        public static IObservable<Unit> AsObservable(
            this NSButtonCell source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return Observable
                .FromEventPattern(h => source.Activated += h, h => source.Activated -= h)
                .Select(_ => Unit.Default);
        }

        public static IObservable<int> AsObservable(
            this NSSlider source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // IntValue is read when each Activated event arrives, so subscribers get the slider
            // position at that event, not at subscription time.
            return Observable
                .FromEventPattern(h => source.Activated += h, h => source.Activated -= h)
                .Select(_ => source.IntValue);
        }
    }
}
