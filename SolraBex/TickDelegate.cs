/*
 * Declares TickWhen, a bool predicate over the current tick and last-run time.
 */
using System;

namespace Amazon.CloudDrive
{
    public delegate bool TickWhen(DateTimeOffset tick, DateTimeOffset lastRan);
}
