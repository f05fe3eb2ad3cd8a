/*
 * Declares an internal type whose only member is an empty parameterless constructor.
 */
namespace System.Diagnostics
{
    internal class PerformanceCounterInstaller
    {
        public PerformanceCounterInstaller()
        {
        }
    }
}
