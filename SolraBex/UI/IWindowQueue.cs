/*
 * Generic over the window parameter type. Current is marked CanBeNull, so callers must check it
 * before use.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    public interface IWindowQueue<TParam>
    {
        [CanBeNull]
        TParam Current { get; }

        void RemoveFirst(Func<TParam, bool> predicate);

        Task ShowNext(TParam param);
    }
}
