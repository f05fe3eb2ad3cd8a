/*
 * A debug-only check that stops an attached debugger when a cancellation token's underlying source
 * looks disposed. Because of Conditional("DEBUG"), calls are dropped unless the calling code is
 * built with DEBUG. It uses reflection to read the token's private m_source field, then that
 * source's non-public IsDisposed property.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace System.Threading.Tasks
{
    [ExcludeFromCodeCoverage]
    public static class CancellationTokenExtensions
    {
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        [DebuggerNonUserCode]
        public static void BreakIfDisposed(this CancellationToken token)
        {
            if (!Debugger.IsAttached)
            {
                return;
            }

            Type type = token.GetType();
            FieldInfo field = type.GetField("m_source", BindingFlags.Instance | BindingFlags.NonPublic);
            // A token with no source, such as a default token, or a missing field, ends the check
            // here.
            if (!(field?.GetValue(token) is CancellationTokenSource cancellationTokenSource))
            {
                return;
            }

            Type resultType = typeof(CancellationTokenSource);
            PropertyInfo isDisposed = resultType.GetProperty("IsDisposed", BindingFlags.Instance | BindingFlags.NonPublic);
            // If the IsDisposed property cannot be found, the source is treated as disposed, so
            // the debugger breaks.
            bool result = (bool?)isDisposed?.GetValue(cancellationTokenSource) ?? true;
            if (result)
            {
                Debugger.Break();
            }
        }
    }
}
