/*
 * Predicate deciding from the current tick and last run whether to run.
 */
using System;

namespace Amazon.Client.Metrics.Util {
	public delegate bool TickWhen( DateTimeOffset tick, DateTimeOffset lastRan );
}
