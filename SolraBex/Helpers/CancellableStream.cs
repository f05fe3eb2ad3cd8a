using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Stream that can be canceled.
    /// </summary>
    public class CancellableStream : ObservableStream
    {
        /// <inheritdoc cref="ObservableStream" />
        private CancellableStream( Stream innerStream, CancellationTokenSource cancellationTokenSource, bool disposeStream = default ) : base( innerStream, disposeStream )
        {
            // The stream owns this source and disposes it when the stream is disposed.
            _cancellationTokenSource = cancellationTokenSource;
            _disposed = false;
        }

        /// <summary>
        /// The stream is canceled with the given token; the inner stream is disposed with this one unless leaveOpen.
        /// </summary>
        public CancellableStream( Stream innerStream, CancellationToken cancellationToken, bool leaveOpen = false )
            : this( innerStream, CancellationTokenSource.CreateLinkedTokenSource( cancellationToken ), !leaveOpen )
        {
        }

        /// <summary>
        /// Cancels the given source when canceled, and raises <see cref="Timedout"/> when reads stall for timeoutInSeconds or stay slow.
        /// </summary>
        public CancellableStream( Stream innerStream, CancellationTokenSource cancellationTokenSource, int timeoutInSeconds )
            : this( innerStream, cancellationTokenSource )
        {
            _timeout = this.SlidingReadTimeout( TimeSpan.FromSeconds( timeoutInSeconds ), onTimeout: ( s, reason ) => Timedout?.Invoke( s, reason ) );
        }

        /// <summary>
        /// Fires when reads time out or the transfer is too slow.
        /// </summary>
        public event EventHandler<ObservableStreamTimeoutReason> Timedout;

        /// <summary>
        /// Fires when stream is canceled.
        /// </summary>
        public IObservable<Unit> OnCancel => _onCancel;

        /// <summary>
        /// Gets the cancellation token.
        /// </summary>
        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        /// <inheritdoc />
        public override string ToString() => @"CancellableStream(" + Name + @")";

        /// <inheritdoc />
        protected override void Dispose( bool disposing )
        {
            // The base stream is disposed first; after that, the disposed flag makes further
            // operations throw OperationCanceledException.
            base.Dispose( disposing );
            _timeout?.Dispose();
            lock ( _disposeLock )
            {
                // Dispose may run more than once, but the token source is disposed only once.
                if ( !_disposed )
                {
                    _disposed = true;
                    _cancellationTokenSource?.Dispose();
                }
            }
        }

        /// <inheritdoc />
        public override void Flush()
        {
            EnsureNotCancelled();
            base.Flush();
        }

        /// <inheritdoc />
        public override long Seek( long offset, SeekOrigin origin )
        {
            EnsureNotCancelled();
            return base.Seek( offset, origin );
        }

        /// <inheritdoc />
        public override void SetLength( long value )
        {
            EnsureNotCancelled();
            base.SetLength( value );
        }

        /// <inheritdoc />
        public override void WriteByte( byte value )
        {
            EnsureNotCancelled();
            base.WriteByte( value );
        }

        /// <inheritdoc />
        public override int ReadByte()
        {
            EnsureNotCancelled();
            return base.ReadByte();
        }

        /// <inheritdoc />
        public override Task WriteAsync( byte[] buffer, int offset, int count, CancellationToken cancellationToken )
        {
            if ( buffer == null )
            {
                throw new ArgumentNullException( nameof( buffer ), @"[NullGuard] buffer is null." );
            }

            EnsureNotCancelled();
            return base.WriteAsync( buffer, offset, count, cancellationToken );
        }

        /// <inheritdoc />
        public override Task<int> ReadAsync( byte[] buffer, int offset, int count, CancellationToken cancellationToken )
        {
            if ( buffer == null )
            {
                throw new ArgumentNullException( nameof( buffer ), @"[NullGuard] buffer is null." );
            }

            EnsureNotCancelled();
            return base.ReadAsync( buffer, offset, count, cancellationToken );
        }

        /// <inheritdoc />
        public override Task CopyToAsync( Stream destination, int bufferSize, CancellationToken cancellationToken )
        {
            if ( destination == null )
            {
                throw new ArgumentNullException( nameof( destination ), @"[NullGuard] destination is null." );
            }

            EnsureNotCancelled();
            return base.CopyToAsync( destination, bufferSize, cancellationToken );
        }

        /// <inheritdoc />
        public override IAsyncResult BeginWrite( byte[] buffer, int offset, int count, AsyncCallback callback, object state )
        {
            if ( buffer == null )
            {
                throw new ArgumentNullException( nameof( buffer ), @"[NullGuard] buffer is null." );
            }

            EnsureNotCancelled();
            return base.BeginWrite( buffer, offset, count, callback, state );
        }

        /// <inheritdoc />
        public override IAsyncResult BeginRead( byte[] buffer, int offset, int count, AsyncCallback callback, object state )
        {
            if ( buffer == null )
            {
                throw new ArgumentNullException( nameof( buffer ), @"[NullGuard] buffer is null." );
            }

            EnsureNotCancelled();
            return base.BeginRead( buffer, offset, count, callback, state );
        }

        /// <inheritdoc />
        public override int Read( [NotNull] byte[] buffer, int offset, int count )
        {
            if ( buffer == null )
            {
                throw new ArgumentNullException( nameof( buffer ), @"[NullGuard] buffer is null." );
            }

            // Exceptions from the inner stream that occur after cancellation are replaced by the
            // cancellation exception, so callers see one consistent error.
            try
            {
                EnsureNotCancelled();
                return base.Read( buffer, offset, count );
            }
            catch ( Exception exc ) when ( IsCanceled )
            {
                App.Logger.Debug( exc, "caught an exception, but the stream was canceled so it is being rethrown as the default canceled exception." );
                // This always throws here because IsCanceled held; the bare rethrow only satisfies
                // the compiler.
                EnsureNotCancelled();
                throw;
            }
        }

        /// <inheritdoc />
        public override void Write( [NotNull] byte[] buffer, int offset, int count )
        {
            if ( buffer == null )
            {
                throw new ArgumentNullException( nameof( buffer ), @"[NullGuard] buffer is null." );
            }

            try
            {
                EnsureNotCancelled();
                base.Write( buffer, offset, count );
            }
            catch ( Exception exc ) when ( IsCanceled )
            {
                App.Logger.Debug( exc, "caught an exception, but the stream was canceled so it is being rethrown as the default canceled exception." );
                EnsureNotCancelled();
                throw;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is canceled].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is canceled]; otherwise, <c>false</c>.
        /// </value>
        private bool IsCanceled => _cancelException != null || _disposed || _cancellationTokenSource.IsCancellationRequested;

        /// <summary>
        /// Ensures not cancelled.
        /// </summary>
        /// <exception cref="Exception">cancel is non-null exception.</exception>
        /// <exception cref="OperationCanceledException">resource is disposed.</exception>
        private void EnsureNotCancelled()
        {
            lock ( _disposeLock )
            {
                // A stored exception takes precedence over the disposed and token checks, so
                // callers get the reason given to Cancel(Exception).
                if ( _cancelException != null )
                {
                    throw _cancelException;
                }
                if ( _disposed )
                {
                    // The token is read after its source may be disposed; this relies on Token
                    // staying readable after disposal.
                    throw new OperationCanceledException( _cancellationTokenSource.Token );
                }
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Cancels the stream by canceling the underlying <see cref="CancellationTokenSource"/> with the provided exception.
        /// </summary>
        /// <param name="exc">exception to be reported on further calls - should be serializable.</param>
        /// <exception cref="ArgumentNullException">exc.</exception>
        public void Cancel( [NotNull] Exception exc )
        {
            if ( exc == null )
            {
                throw new ArgumentNullException( nameof( exc ), @"[NullGuard] exc is null." );
            }

            lock ( _disposeLock )
            {
                // The exception is stored before cancelling, and both steps happen under the same
                // lock, so no caller can see a canceled token without the stored reason.
                _cancelException = exc;
                Cancel();
            }
        }

        /// <summary>
        /// Cancels the stream and signals <see cref="OnCancel"/>.
        /// </summary>
        public void Cancel()
        {
            lock ( _disposeLock )
            {
                // After disposal, cancelling is a no-op and OnCancel does not fire, because the
                // token source is already disposed.
                if ( _disposed )
                {
                    return;
                }
                _cancellationTokenSource.Cancel();
                // OnCancel fires on every Cancel call made before disposal, including repeats, and
                // subscribers run while the lock is held.
                _onCancel.OnNext( Unit.Default );
            }
        }

        /// <summary>
        /// Source of cancellation tokens.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Fires when stream is canceled.
        /// </summary>
        private readonly Subject<Unit> _onCancel = new Subject<Unit>();

        /// <summary>
        /// if non-null, exception to be reported on further calls.
        /// </summary>
        private Exception? _cancelException;

        /// <summary>
        /// True if disposed.
        /// </summary>
        private bool _disposed;

        private readonly IDisposable _timeout;

        /// <summary>
        /// Lock for checking disposed.
        /// </summary>
        private readonly object _disposeLock = new object();
    }
}
