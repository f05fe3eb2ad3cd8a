/*
 * Pairs a value with a separate disposable so the two travel together; Dispose releases only the
 * paired disposable, and Value stays readable afterwards.
 */
using System;

namespace Amazon.CloudDrive.Helpers
{
	public sealed class Disposable<T> : IDisposable
	{
		private readonly T _value;
		private readonly IDisposable _disposable;

		public Disposable(T value, IDisposable disposable)
		{
			if (value == null) throw new ArgumentNullException(nameof(value));
			if (disposable == null) throw new ArgumentNullException(nameof(disposable));

			_value = value;
			_disposable = disposable;
		}

		public void Dispose()
		{
			_disposable.Dispose();
		}

		public T Value => _value;
	}
}
