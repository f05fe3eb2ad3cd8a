/*
 * Marks classes and interfaces, and is inherited by subclasses; it defaults to all app modes and
 * first-time frequency unless the properties are set.
 */
namespace Amazon.CloudDrive.Infrastructure
{
	using System;
	using JetBrains.Annotations;

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
	public class RunContextAttribute : Attribute
	{
		public RunContextAttribute()
		{
			Mode = AppMode.All;
			Frequency = RunFrequency.FirstTime;
		}

		public AppMode Mode { get; set; }

		public RunFrequency Frequency { get; set; }
	}
}
