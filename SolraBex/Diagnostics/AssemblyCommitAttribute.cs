/*
 * Assembly-level attribute that holds a non-null commit identifier and prints it as a prefix of at
 * most eight characters by default.
 */
using System;

namespace Amazon.CloudDrive.Diagnostics
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyCommitAttribute : Attribute
    {
        public string Commit { get; }

        public AssemblyCommitAttribute(string commit)
        {
            Commit = commit ?? throw new ArgumentNullException(nameof(commit));
        }

        public override string ToString()
        {
            return ToString(8);
        }

        public string ToString(int max)
        {
            // A commit shorter than max is kept whole, so "abc" with max 8 stays "abc"; a negative
            // max makes Substring throw.
            return Commit?.Substring(0, Math.Min(Commit.Length, max));
        }
    }
}
