using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.UI.Helpers
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Another implementation of Rx Pausable.
        /// This implementation allows for arbitrary buffer clearing stream as well as ability
        /// to change on the fly what items are buffered.
        /// Example: ones you publish unstarred images, they get buffered. If you clear buffer trigger stream,
        /// the images are still in the buffer, so you can change filter to starred.
        /// </summary>
        /// <typeparam name="T">Type of the results being passed through the stream.</typeparam>
        /// <param name="sourceStream">The stream to be made pausable.</param>
        /// <param name="isPausedStream">Provides indicator of current pause state.</param>
        /// <param name="clearBufferTriggerStream">
        /// Clears buffer but keeps the stream running, and starts buffering after.
        /// Emits items that have already been buffered.
        /// </param>
        /// <returns>A stream that can be paused. 'Dumps' the items while paused.</returns>
        public static IObservable<T> Pausable<T>(this IObservable<T> sourceStream, IObservable<bool> isPausedStream,
            IObservable<Unit> clearBufferTriggerStream)
        {
            if (sourceStream == null) throw new ArgumentNullException(nameof(sourceStream));
            if (isPausedStream == null) throw new ArgumentNullException(nameof(isPausedStream));
            if (clearBufferTriggerStream == null) throw new ArgumentNullException(nameof(clearBufferTriggerStream));

            return Observable.Create<T>(o =>
            {
                // Publish shares one subscription to the source between every inner pausable
                // stream that Switch moves through; it connects only after the pipeline is wired.
                var source = sourceStream.Publish();
                // Replay(1) gives each new inner stream the current pause state at once, and
                // DistinctUntilChanged ignores repeats of the same state.
                var refIsPaused = isPausedStream.DistinctUntilChanged().Replay(1);

                var initialized = false;
                var stream = clearBufferTriggerStream
                    .StartWith(Unit.Default) //this is what releases the initial buffer
                    .CombineLatest(refIsPaused, (clearBuffer, isPaused) => // even if we end up ignoring the result
                      new
                      {
                          clearBuffer, isPaused
                      })
                    .Where(t => !initialized || t.isPaused) // if not initialized, or paused, listen to what we get
                                                            // if not initialized, also signal initialization
                    .Do(_ => initialized = true)
                    .Select(_ => source.PausableInternal(refIsPaused))
                    .Switch() // transition between current stream and one that is clean
                    .Subscribe(o);

                // Connections are made after subscribing, so no source item or pause state is
                // emitted before the pipeline exists.
                return new CompositeDisposable
                {
                    stream, refIsPaused.Connect(), source.Connect()
                };
            });
        }

        public static IObservable<T> Pausable<T>(this IObservable<T> sourceStream, IObservable<bool> isPausedStream,
            bool startPaused = false)
        {
            if (sourceStream == null) throw new ArgumentNullException(nameof(sourceStream));
            if (isPausedStream == null) throw new ArgumentNullException(nameof(isPausedStream));

            // Without a first pause value the stream would emit nothing until isPausedStream
            // produces one.
            return sourceStream.PausableInternal(isPausedStream.StartWith(startPaused));
        }

        // same as Rx implementation, but: doesn't start paused, and doesn't publish, so consumer takes responsibility
        private static IObservable<T> PausableInternal<T>(this IObservable<T> sourceStream, IObservable<bool> isPausedStream)
        {
            return Observable.Create<T>(o =>
            {
                var replaySubjectSubscription = new SerialDisposable();

                var dataChangeStreamSubscription = sourceStream
                    .Publish(stream =>
                    {
                        ReplaySubject<T> replaySubject = null;
                        return isPausedStream.DistinctUntilChanged()
                            .Select(isPaused =>
                            {
                                if (isPaused) //pause recording
                                {
                                    replaySubject = new ReplaySubject<T>();
                                    // Each pause starts a new buffer; SerialDisposable drops the
                                    // previous buffer's subscription.
                                    replaySubjectSubscription.Disposable = stream.Subscribe(replaySubject);
                                    return Observable.Empty<T>();
                                }
                                //unpause
                                if (replaySubject != null)
                                {
                                    // Buffered items play first, then live ones; completing the
                                    // subject lets Concat move on to the live stream.
                                    var oldData = replaySubject.Concat(stream);
                                    replaySubject.OnCompleted();
                                    replaySubject = null;
                                    return oldData;
                                }
                                return stream;
                            })
                            .Switch();
                    })
                    .Subscribe(o);

                return new CompositeDisposable(dataChangeStreamSubscription, replaySubjectSubscription);
            });
        }
    }
}
