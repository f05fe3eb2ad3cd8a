// Stand-in for the NullGuard attribute library (not served by the package registry).
// The attributes only mark code; stubs/NullGuard.Fody weaves the checks they steer.
using System;

namespace NullGuard
{
    [Flags]
    public enum ValidationFlags
    {
        None = 0,
        Properties = 1,
        Arguments = 2,
        OutValues = 4,
        ReturnValues = 8,
        NonPublic = 16,
        Methods = Arguments | OutValues | ReturnValues,
        AllPublicArguments = Properties | Arguments,
        AllPublic = Properties | Methods,
        All = AllPublic | NonPublic,
        NotEmpty = 32,
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class AllowNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class ValidateNotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class AssertNotNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class NullGuardAttribute : Attribute
    {
        public NullGuardAttribute(ValidationFlags flags) { Flags = flags; }

        public ValidationFlags Flags { get; }
    }
}
