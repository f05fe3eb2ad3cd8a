using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    /// <summary>
    /// This class will completely report all the <see cref="IWorkersStateMachine"/>, including
    /// The state of upload/download of a global queue of item to be synced
    /// </summary>
    public sealed class WorkersStateReport : IXrayReport
    {
        private readonly IWorkersStateMachine _workersStateMachine;

        /// <summary>
        /// Creates an instance
        /// </summary>
        public WorkersStateReport(IWorkersStateMachine workersStateMachine)
        {
            if (workersStateMachine == null) throw new ArgumentNullException(nameof(workersStateMachine));

            this._workersStateMachine = workersStateMachine;
        }

        /// <inheritdoc cref="IXrayReport"/>
        /// <returns>
        /// a json object contains a key and value that will be populated by the
        /// <see cref="WorkerState.Name"/> hot key and its corresponding state
        /// </returns>
        public Task<IEnumerable<JObject>> CreateReportData()
        {
            // The whole state machine becomes one snippet. The shared serializer skips reference
            // loops and omits null or default members.
            return Task.FromResult(JObject.FromObject(_workersStateMachine, XrayReporter.DefaultJsonSerializer)
                                          .FromSingle());
        }
    }
}
