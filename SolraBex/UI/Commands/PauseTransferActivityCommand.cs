/*
 * Pauses and resumes every transfer worker on user request. Each command records two metrics: the
 * configurable Metric, tagged with an action name and the parameter as content type, and a global
 * PauseAll or ResumeAll count. It then starts the worker state machine call on a thread-pool task,
 * so Execute does not wait for the workers to change state. Both commands pass
 * PauseSource.UserPaused.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.Commands
{
    public class PauseTransferActivityCommand : CommandBase
    {
        private readonly IWorkersStateMachine _workersStateMachine;

        /// <summary>
        /// Can be replaced before Execute to log the click under a different metric; defaults to
        /// StatusClick.
        /// </summary>
        public BusinessMetrics Metric { get; set; } = BusinessMetrics.StatusClick;

        public PauseTransferActivityCommand(IWorkersStateMachine workersStateMachine)
        {
            _workersStateMachine = workersStateMachine;
        }

        public override async void Execute([JetBrains.Annotations.CanBeNull] object parameter)
        {
            // Null when the parameter is missing or not a string; the metric is still recorded.
            var contentType = parameter as string;

            App.AddBusinessMetric(Metric, 1, "Pause", contentType);
            App.AddBusinessMetric(BusinessMetrics.PauseAll, 1);
            Task.Run(() => _workersStateMachine.PauseAll(PauseSource.UserPaused)).ObserveFaults();
        }
    }

    public class ResumeTransferActivityCommand : CommandBase
    {
        private readonly IWorkersStateMachine _workersStateMachine;

        /// <summary>
        /// Same default and purpose as the pause command's Metric, used for resume clicks.
        /// </summary>
        public BusinessMetrics Metric { get; set; } = BusinessMetrics.StatusClick;

        public ResumeTransferActivityCommand(IWorkersStateMachine workersStateMachine)
        {
            _workersStateMachine = workersStateMachine;
        }

        public override async void Execute([JetBrains.Annotations.CanBeNull] object parameter)
        {
            var contentType = parameter as string;

            App.AddBusinessMetric(Metric, 1, "Resume", contentType);
            App.AddBusinessMetric(BusinessMetrics.ResumeAll, 1);
            Task.Run(() => _workersStateMachine.ResumeAll(PauseSource.UserPaused)).ObserveFaults();
        }
    }
}
