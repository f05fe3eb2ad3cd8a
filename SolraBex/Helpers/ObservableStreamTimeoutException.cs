/*
 * An exception for observable stream timeouts that carries an ObservableStreamTimeoutReason
 * alongside its message.
 */
namespace Amazon.CloudDrive.Helpers
{
	using System;

	public class ObservableStreamTimeoutException : Exception
	{
		public ObservableStreamTimeoutException(string message, ObservableStreamTimeoutReason reason)
			: base(message)
		{
			Reason = reason;
		}

		public ObservableStreamTimeoutReason Reason { get; private set; }
	}
}
