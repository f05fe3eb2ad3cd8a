/*
 * Broadcasts notifications to a lock-guarded list of observers. Each OnNext, OnError or
 * OnCompleted copies the list under the lock, then calls the observers outside it. Because of
 * this, an observer may subscribe or unsubscribe during a callback without changing the list being
 * iterated. Subscribe returns a disposable that removes the observer again. OnCompleted does not
 * end the subject, so later notifications still reach subscribers.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Helpers
{
    public class SubjectLite<T> : IObservable<T>, IObserver<T>
    {
        private readonly object _lock = new object();
        private readonly List<IObserver<T>> _observers = new List<IObserver<T>>();

        public int Subscribers
        {
            get
            {
                lock (_lock)
                {
                    return _observers.Count;
                }
            }
        }

        public void OnCompleted()
        {
            List<IObserver<T>> observers;
            lock (_lock)
            {
                observers = new List<IObserver<T>>(_observers);
            }

            // An exception from one observer stops delivery to the rest of the snapshot and
            // propagates to the caller.
            foreach (var observer in observers)
            {
                observer.OnCompleted();
            }
        }

        public void OnError(Exception error)
        {
            if (error == null) throw new ArgumentNullException(nameof(error));

            List<IObserver<T>> observers;
            lock (_lock)
            {
                observers = new List<IObserver<T>>(_observers);
            }

            foreach (var observer in observers)
            {
                observer.OnError(error);
            }
        }

        public void OnNext(T value)
        {
            // Null values are rejected before any observer sees them.
            if (value == null) throw new ArgumentNullException(nameof(value));

            List<IObserver<T>> observers;
            lock (_lock)
            {
                observers = new List<IObserver<T>>(_observers);
            }

            foreach (var observer in observers)
            {
                observer.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException(nameof(observer));

            lock (_lock)
            {
                // Subscribing the same observer twice keeps one entry. Both returned disposables
                // remove that entry, so disposing either one ends delivery.
                if (!_observers.Contains(observer))
                {
                    _observers.Add(observer);
                }
            }

            return new SubjectLiteUnsubscriber(this, observer);
        }

        private void Unsubscribe(IObserver<T> observer)
        {
            lock (_lock)
            {
                if (_observers.Contains(observer))
                {
                    _observers.Remove(observer);
                }
            }
        }

        private class SubjectLiteUnsubscriber : IDisposable
        {
            private readonly SubjectLite<T> _subject;
            private readonly IObserver<T> _observer;

            public SubjectLiteUnsubscriber(SubjectLite<T> subject, IObserver<T> observer)
            {
                _subject = subject;
                _observer = observer;
            }

            public void Dispose()
            {
                // Dispose may be repeated; later calls find the observer gone and do nothing.
                if (_observer != null)
                {
                    _subject.Unsubscribe(_observer);
                }
            }
        }
    }
}
