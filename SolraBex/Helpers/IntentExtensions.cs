using System;
using System.Reactive;
using Amazon.CloudDrive.Services.Events;
using ReactiveUI;

namespace Amazon.CloudDrive.Helpers
{
    public static class IntentExtensions
    {
        // Use where the view only needs to communicate the intent and not any values
        public static IDisposable PublishIntent<TIntent>(
            this IObservable<Unit> source)
            where TIntent : ICloudDriveEvent, new()
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Builds a new intent for each emitted value, so subscribers never share an instance.
            return source.PublishIntent(() => new TIntent());
        }

        // Create the intent using the supplied delegate.
        // This overload has the ability to create an intent with contextual information (e.g. the current window position to restore).
        public static IDisposable PublishIntent<TIntent>(
            this IObservable<Unit> source,
            Func<TIntent> createIntent)
            where TIntent : ICloudDriveEvent
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (createIntent == null)
            {
                throw new ArgumentNullException(nameof(createIntent));
            }

            // createIntent is called at each emission rather than at subscribe time, so the intent
            // captures the context current at that moment.
            return source.Subscribe(_ => App.EventService.Publish(createIntent()));
        }

        // Create the intent using the supplied delegate.
        public static IDisposable PublishIntent<TValue, TIntent>(
            this IObservable<TValue> source,
            Func<TValue, TIntent> createIntent)
            where TIntent : ICloudDriveEvent
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (createIntent == null)
            {
                throw new ArgumentNullException(nameof(createIntent));
            }

            // The returned IDisposable is the only way to stop publishing, so callers must keep it
            // and dispose it with the view.
            return source.Subscribe(value =>
            {
                App.EventService.Publish(createIntent(value));
            });
        }
    }
}
