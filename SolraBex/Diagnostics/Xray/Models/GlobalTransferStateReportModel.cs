using System;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Newtonsoft.Json;
using NullGuard;

namespace Amazon.CloudDrive.Diagnostics.Xray.Models
{
    /// <summary>
    /// This is a sub model used by <see cref="TransfersStateReport"/>
    /// </summary>
    public sealed class GlobalTransferStateReportModel
    {
        /// <summary>
        /// Creates an instance
        /// </summary>
        /// <param name="name">The name of the report, which will be used as a key</param>
        public GlobalTransferStateReportModel(
            [AllowNull] string name,
            [AllowNull] IGlobalTransferState globalTransferState)
        {
            // Both values are required. Name is written as snippetName, the key that tags each
            // snippet in the report.
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (globalTransferState == null) throw new ArgumentNullException(nameof(globalTransferState));

            this.Name = name;
            this.GlobalTransferState = globalTransferState;
        }

        /// <summary>
        /// The name of the report, which will be used as a key
        /// </summary>
        [JsonProperty("snippetName")]
        public string Name { get; }

        /// <summary>
        /// the <see cref="IGlobalTransferState"/> being reported
        /// </summary>
        public IGlobalTransferState GlobalTransferState { get; }
    }
}
