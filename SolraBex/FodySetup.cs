/*
 * Checks at run time that null-check weaving is active by calling two empty methods. Injected
 * guards would make the first throw ArgumentNullException on its null argument and the second
 * throw InvalidOperationException on its null return. Validate throws if either call completes
 * normally.
 */
using System;

namespace Amazon.CloudDrive
{
	public static class FodySetup
	{
		public static bool NullGuardEnabled()
		{
			try
			{
				// Without a woven guard this call simply returns, and the method then reports
				// weaving as off.
				PublicMethod_ShouldThrow_ArgumentNullException(null);
				return false;
			}
			catch (ArgumentNullException)
			{
			}

			try
			{
				PublicMethod_ShouldThrow_WhenNullReturned();
				return false;
			}
			catch (InvalidOperationException)
			{
			}

			return true;
		}

		public static void PublicMethod_ShouldThrow_ArgumentNullException(object o)
		{
		}

		public static object PublicMethod_ShouldThrow_WhenNullReturned()
		{
			return null;
		}

		public static void Validate()
		{
			bool enabled = NullGuardEnabled();
			if (!enabled)
			{
				throw new NotImplementedException("Fody validation failed.  Please make sure the appropriate modules are enabled.");
			}
		}
	}
}
