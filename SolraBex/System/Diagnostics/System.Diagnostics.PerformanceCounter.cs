/*
 * Declares two performance counter enums inside the System.Diagnostics namespace. Unknown is set
 * to -1, so SingleInstance is 0 and MultiInstance is 1.
 */
using System.Diagnostics;

namespace System.Diagnostics
{
	public enum PerformanceCounterCategoryType
	{
		Unknown = -1,
		SingleInstance,
		MultiInstance,
	}

	public enum PerformanceCounterInstanceLifetime
	{
		Global = 0,
		Process = 1
	}
}
