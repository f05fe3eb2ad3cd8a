using System;
using System.IO;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Runs a call again, after a back-off, while its response or exception is judged transient.
    /// Before each attempt it waits for the network; when that does not come back, the network
    /// error response is returned. Once the retries are used up the max-retries response is
    /// returned (an exception that is not transient is rethrown at once).
    /// </summary>
    public abstract class RetriableService<TResponse> : IDisposable where TResponse : class
    {
        /// <summary>
        /// Back-off used when the caller gives none: 1 s, 2 s, 4 s … up to 30 s.
        /// </summary>
        protected virtual IBackoffStrategy DefaultBackoffStrategy { get; } =
            new ExponentialBackoffStrategy(() => 0, () => 2, () => TimeSpan.FromSeconds(1), () => TimeSpan.FromSeconds(30));

        /// <summary>
        /// Attempts after the first when the caller gives no limit.
        /// </summary>
        protected virtual int DefaultMaxRetries => 3;

        public Task<T> Retriable<T>(Func<Task<T>> call, IBackoffStrategy strategy = null, int? maxRetries = null)
            where T : TResponse, new() =>
            Retriable(call, CancellationToken.None, strategy, maxRetries);

        public async Task<T> Retriable<T>(Func<Task<T>> call, CancellationToken cancellationToken, IBackoffStrategy strategy = null, int? maxRetries = null)
            where T : TResponse, new()
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }

            strategy = strategy ?? DefaultBackoffStrategy;
            var retries = maxRetries ?? DefaultMaxRetries;
            for (var attempt = 0; ; attempt++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var networkError = await GetNetworkErrorIfOneOccurs<T>().ConfigureAwait(false);
                if (networkError != null)
                {
                    return networkError;
                }

                try
                {
                    var response = await call().ConfigureAwait(false);
                    if (response == null || !ResponseShouldBeBackedOff(response))
                    {
                        return response;
                    }
                }
                catch (Exception e) when (!cancellationToken.IsCancellationRequested && ExceptionShouldBeBackedOff(e))
                {
                    App.Logger.Warning(e, "Attempt {0} failed; backing off.", attempt + 1);
                }

                if (attempt >= retries)
                {
                    return GetMaxRetriesExceededResponse<T>(attempt);
                }

                await Task.Delay(strategy.GetBackOff(attempt + 1), cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Blocking form, for callers that are synchronous themselves.
        /// </summary>
        public T Retriable<T>(Func<T> call, IBackoffStrategy strategy = null, int? maxRetries = null)
            where T : TResponse, new() =>
            Task.Run(() => Retriable(() => Task.FromResult(call()), strategy, maxRetries)).GetAwaiter().GetResult();

        /// <summary>
        /// Observable form: a transient failed item or error re-subscribes to a fresh call after
        /// the back-off, so earlier items may be delivered again. When the retries are used up the
        /// error is passed on.
        /// </summary>
        public IObservable<T> Retriable<T>(Func<IObservable<T>> call, IBackoffStrategy strategy = null, int? maxRetries = null)
            where T : TResponse, new()
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }

            strategy = strategy ?? DefaultBackoffStrategy;
            var retries = maxRetries ?? DefaultMaxRetries;

            IObservable<T> Attempt(int attempt) =>
                Observable.Defer(call)
                    .Select(r => r != null && ResponseShouldBeBackedOff(r) ? throw ConvertResponseToException(r) : r)
                    .Catch<T, Exception>(e => attempt < retries && ExceptionShouldBeBackedOff(e)
                        ? Observable.Timer(strategy.GetBackOff(attempt + 1)).SelectMany(_ => Attempt(attempt + 1))
                        : Observable.Throw<T>(e));

            return Attempt(0);
        }

        /// <summary>
        /// Transport failures and timeouts are transient.
        /// </summary>
        public virtual bool ExceptionShouldBeBackedOff(Exception e) =>
            e is HttpRequestException || e is IOException || e is TimeoutException || e is TaskCanceledException
            || e is System.Net.WebException || e is System.Net.Sockets.SocketException;

        public abstract bool ResponseShouldBeBackedOff<T>(T response) where T : TResponse;

        public abstract Exception ConvertResponseToException<T>(T response) where T : TResponse;

        public abstract T GetMaxRetriesExceededResponse<T>(int retries) where T : TResponse, new();

        /// <summary>
        /// Waits for the network; null when it is available, else the response to give up with.
        /// </summary>
        public abstract Task<T> GetNetworkErrorIfOneOccurs<T>() where T : TResponse, new();

        public virtual void Dispose()
        {
        }
    }
}
