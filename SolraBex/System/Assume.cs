/*
 * Soft assertions: each check logs a warning through App.Logger when it fails and, if a debugger
 * is attached, breaks into it. They never throw, so execution continues. The caller-info
 * attributes let the compiler fill in the calling member, line and file. Log reduces the file path
 * to a file name and reports it with the parameter name, the operation that failed and the
 * compared value. The debugger attributes keep stepping from entering these methods.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Amazon.CloudDrive;

namespace System
{
    [DebuggerNonUserCode]
    [DebuggerStepThrough]
    public static class Assume
    {
        [DebuggerNonUserCode]
        public static void IsNotNull(object target, string paramName, string message = null,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "")
        {
            if(target == null)
            {
                // Reports the operation as "IsNotNull" with no comparison value.
                Log(filePath, memberName, lineNumber, paramName, "IsNotNull", null, message);
            }
        }

        [DebuggerNonUserCode]
        public static void AreEqual<T>(T target, T expected, string paramName, string message = null,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "")
        {
            // The default message is built before the check. For example, AreEqual(count, 3,
            // "count") yields "count should be equal to 3".
            message = message ?? string.Format("{0} should be equal to {1}", paramName, expected);

            // Compared through object.Equals, so a null expected of a reference type is handled.
            if(!object.Equals(expected, target))
            {
                Log(filePath, memberName, lineNumber, paramName, "!=", expected, message);
            }
        }

        [DebuggerNonUserCode]
        public static void AreNotEqual<T>(T target, T expected, string paramName, string message = null,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "")
        {
            message = message ?? string.Format("{0} should not be equal to {1}", paramName, expected);

            if(object.Equals(expected, target))
            {
                // "==" is logged because the values matched when they should not.
                Log(filePath, memberName, lineNumber, paramName, "==", expected, message);
            }
        }

        [DebuggerNonUserCode]
        public static void Assert(bool condition, string message,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "")
        {
            if(condition)
            {
                return;
            }

            Log(filePath, memberName, lineNumber, null, null, null, message);
        }

        [DebuggerNonUserCode]
        public static void ShouldNotHappen(string message,
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerFilePath] string filePath = "")
        {
            // Logs unconditionally, because reaching this call is itself the failure.
            Log(filePath, memberName, lineNumber, null, null, null, message);
        }

        [DebuggerNonUserCode]
        private static void Log(string filePath, string memberName, int lineNumber, string paramName, string operation, object comparison = null, string message = "")
        {
            if(Debugger.IsAttached)
            {
                Debugger.Break();
            }

            var fileName = Path.GetFileName(filePath);
            // The seven slots hold the file name, member, line, parameter name, operation,
            // comparison and message. Nulls pass through for the fields a check does not use.
            App.Logger.Warning("Assumption Failed: {0}:{1}:{2}, {3} {4} {5}: {6}",
                new object[] { fileName, memberName, lineNumber, paramName, operation, comparison, message });
        }
    }
}
