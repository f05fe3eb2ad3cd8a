using System;
using System.Reactive.Disposables;

namespace Amazon.CloudDrive.Helpers
{
	public static class DisposableExtensions
	{
		/// <summary>
		/// Subscribes without handlers and ties the subscription to scope. An OnError from the
		/// source is not handled here.
		/// </summary>
		public static void WithScope<T>(this IObservable<T> source, CompositeDisposable scope)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (scope == null) throw new ArgumentNullException(nameof(scope));
			source.Subscribe().WithScope(scope);
		}

		/// <summary>
		/// Dispose disposable when scope is disposed.
		/// </summary>
		/// <param name="disposable">Disposable object</param>
		/// <param name="scope">Scope to add disposable to</param>
		/// <returns>Disposable object</returns>
		public static T WithScope<T>(this T disposable, CompositeDisposable scope) where T : IDisposable
		{
			if (disposable == null) throw new ArgumentNullException(nameof(disposable));
			if (scope == null) throw new ArgumentNullException(nameof(scope));
			// Disposing the scope disposes this too. If scope is already disposed,
			// CompositeDisposable disposes it at once.
			scope.Add(disposable);
			return disposable;
		}
	}
}
