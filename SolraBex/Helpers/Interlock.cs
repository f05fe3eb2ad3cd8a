/*
 * Uses a shared long as a non-blocking flag, 0 free and 1 held, that is changed only by atomic
 * operations.
 */
using System.Threading;

namespace Amazon.CloudDrive.Helpers
{
	/// <summary>
	/// Interlock mechanisms for creating thread blocking algorithms.
	/// </summary>
	public static class Interlock
	{
		public const long Unlocked = 0;
		public const long Locked = 1;

		public static bool TryLock(ref long location)
		{
			// Returns true only for the one caller that swaps 0 to 1.
			return Interlocked.CompareExchange(ref location, Locked, Unlocked) == Unlocked;
		}

		public static bool IsLocked(ref long location)
		{
			return Interlocked.Read(ref location) == Locked;
		}

		public static void Unlock(ref long location)
		{
			Interlocked.Exchange(ref location, Unlocked);
		}
	}
}
