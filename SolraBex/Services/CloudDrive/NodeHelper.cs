/*
 * Extension methods on Node compare a node's name with a sync record's local name, and pick the
 * dates and name forms to use for a node. Each public method throws ArgumentNullException for a
 * null argument before doing any work. Name forms come from node.Name through PathEx, and dates
 * prefer the client-set properties over the node's own dates. An exception type that carries a
 * Node is also declared.
 */
namespace Amazon.CloudDrive.Services.CloudDrive
{
    using System.Diagnostics.CodeAnalysis;
    using Amazon.CloudDrive.Helpers;
    using CloudDrive.Model;
    using FilesSync.Model;
    using JetBrains.Annotations;
    using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

    public static class NodeHelper
    {
        /// <summary>
        /// Compares the PathEx local form of the node's name with the record's LocalName using
        /// ordinal, case-sensitive string equality, so "Report.txt" and "report.txt" do not match;
        /// a null argument throws rather than returning false.
        /// </summary>
        [Pure, NotNull, AssertionMethod]
        public static bool NameEquals([NotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] this Node node, [NotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] FilesSyncRecord record)
        {
            if (node is null)
            {
                throw new System.ArgumentNullException(nameof(node), "[NullGuard] node is null.");
            }

            if (record is null)
            {
                throw new System.ArgumentNullException(nameof(record), "[NullGuard] record is null.");
            }

            return node.GetLocalName() == record.LocalName;
        }

        /// <summary>
        /// Mirror overload, so a record can be compared from either side; it delegates to the
        /// node-first overload, so both directions always agree.
        /// </summary>
        [Pure, NotNull, AssertionMethod]
        public static bool NameEquals([NotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] this FilesSyncRecord record, [NotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] Node node)
        {
            if (record is null)
            {
                throw new System.ArgumentNullException(nameof(record), "[NullGuard] record is null.");
            }

            if (node is null)
            {
                throw new System.ArgumentNullException(nameof(node), "[NullGuard] node is null.");
            }

            return node.NameEquals(record);
        }

        public static System.DateTimeOffset GetCreationDate([NotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] this Node node)
        {
            if (node is null)
            {
                throw new System.ArgumentNullException(nameof(node), "[NullGuard] node is null.");
            }

            // If ClientProperties is null or its DateCreated is null, the node's own CreatedDate
            // is used instead.
            return node.ClientProperties?.DateCreated ?? node.CreatedDate;
        }

        public static System.DateTimeOffset GetModificationDate([NotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] this Node node)
        {
            if (node is null)
            {
                throw new System.ArgumentNullException(nameof(node), "[NullGuard] node is null.");
            }

            // Same fallback for modification time: a client-supplied DateUpdated wins, otherwise
            // ModifiedDate.
            return node.ClientProperties?.DateUpdated ?? node.ModifiedDate;
        }

        /// <summary>
        /// NameEquals depends on this conversion. A null result from PathEx throws
        /// InvalidOperationException, so callers never receive null.
        /// </summary>
        public static string GetLocalName([NotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] this Node node)
        {
            if (node is null)
            {
                throw new System.ArgumentNullException(nameof(node), "[NullGuard] node is null.");
            }

            return PathEx.GetLocalName(node.Name)
                ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.CloudDrive.NodeHelper::GetLocalName(Amazon.CloudDrive.Services.CloudDrive.Model.Node)' is null.");
        }

        /// <summary>
        /// Cloud-side counterpart of GetLocalName, with the same rule for a null result.
        /// </summary>
        public static string GetCloudName([NotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] this Node node)
        {
            if (node is null)
            {
                throw new System.ArgumentNullException(nameof(node), "[NullGuard] node is null.");
            }

            return PathEx.GetCloudName(node.Name)
                ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.CloudDrive.NodeHelper::GetCloudName(Amazon.CloudDrive.Services.CloudDrive.Model.Node)' is null.");
        }
    }

    /// <summary>
    /// Carries the Node it concerns; Node can only be assigned inside this class, and coverage
    /// tools skip this type.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class NodeKindException : System.Exception
    {
        public Node Node { get; private set; }
    }
}
