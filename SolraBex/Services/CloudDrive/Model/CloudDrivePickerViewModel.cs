/*
 * Keeps observable state for browsing node branches: the selected node id, node, branch, a
 * network-availability flag and a Refreshing flag, each raising change notifications through
 * RaiseAndSetIfChanged where a backing field exists. The branch loaders set Refreshing around
 * calls to the node service. Refresh asks the changes service for the latest changes but stops
 * waiting after a fixed limit. The constructor subscribes to the first get-changes-start-completed
 * event to recompute the sizes of the nodes in the selected branch, and Dispose releases that
 * subscription.
 */
namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    #region Using Directives

    using System;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using JetBrains.Annotations;
    using ReactiveUI;
    using Services;
    using Workers;

    #endregion

    public class CloudDrivePickerViewModel : ReactiveLiteObject
    {
        [NotNull] private readonly INodeService _nodeService;
        [NotNull] private readonly ICloudDriveChangesService _changesService;
        [NotNull] private readonly IAppStatus _appStatus;
        /// <summary>
        /// Subscription created in the constructor and released only in Dispose(true).
        /// </summary>
        [NotNull] private readonly IDisposable _getChangesEventSubscription;

        private string _selectedNodeId;
        private Node _node;
        private bool _wasNetworkAvailable;
        
        private bool _refreshing;
        /// <summary>
        /// Upper bound on how long Refresh waits for the changes fetch; the fetch itself is not
        /// cancelled when this expires.
        /// </summary>
        private static readonly TimeSpan MaximumLoadTime = TimeSpan.FromSeconds(3);

        public CloudDrivePickerViewModel([NotNull] INodeService nodeService,
                                         [NotNull] ICloudDriveChangesService changesService,
                                         [NotNull] IAppStatus appStatus,
                                         [NotNull] IObservable<Events.ICloudDriveEvent> cloudDriveEvents)
        {
            _nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
            _changesService = changesService ?? throw new ArgumentNullException(nameof(changesService));
            _appStatus = appStatus ?? throw new ArgumentNullException(nameof(appStatus));
            if (cloudDriveEvents == null)
            {
                throw new ArgumentNullException(nameof(cloudDriveEvents));
            }

            // Goes through the property setter, so a notification is raised when the status
            // differs from the field's initial false.
            WasNetworkAvailable = appStatus.IsNetworkAvailable;
            // OfType drops every other event type, and Take(1) means only the first matching event
            // triggers a resize; later ones are ignored and the sequence then completes.
            _getChangesEventSubscription = cloudDriveEvents.OfType<CloudDriveGetChangesStartCompletedEvent>()
                                                           .Take(1)
                                                           .Subscribe(_ =>
                                                                      {
                                                                          ResizePathNodes();
                                                                      });
        }

        public async Task<NodeBranch> GetNodeBranch([NotNull] string nodeId)
        {
            if (nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId));
            }

            // Refreshing is cleared in finally, so a faulting service call does not leave it stuck
            // at true, while the exception still reaches the caller.
            Refreshing = true;
            NodeBranch ret;
            try
            {
                ret = await _nodeService.GetNodeBranch(nodeId).ConfigureAwait(false);
            }
            finally
            {
                Refreshing = false;
            }

            return ret;
        }

        public async Task<NodeBranch> GetRootBranch()
        {
            Refreshing = true;
            NodeBranch ret;
            try
            {
                ret = await _nodeService.GetRootBranch().ConfigureAwait(false);
            }
            finally
            {
                Refreshing = false;
            }

            return ret;
        }

        private void ResizePathNodes()
        {
            // Does nothing when no branch is selected; otherwise each node's size calculation is
            // started with InBackground rather than awaited, so this returns before any of them
            // finish.
            SelectedNodeBranch?.ToList().ForEach(node => _nodeService.CalculatePathNodeSize(node).InBackground());
        }

        public bool WasNetworkAvailable
        {
            get => _wasNetworkAvailable;
            set => this.RaiseAndSetIfChanged(ref _wasNetworkAvailable, value);
        }

        public void RefreshNetwork()
        {
            WasNetworkAvailable = _appStatus.IsNetworkAvailable;
        }

        public async Task Refresh()
        {
            // The network flag is updated even when the load below is skipped during a cold boot
            // or while offline.
            WasNetworkAvailable = _appStatus.IsNetworkAvailable;
            if (!_appStatus.IsColdBooting && _appStatus.IsNetworkAvailable)
            {
                Refreshing = true;
                // WhenAny hands back whichever task finishes first without awaiting it, so a
                // failure in GetLatestChanges is not rethrown here, and after three seconds
                // Refreshing turns false even if changes are still loading.
                await Task.WhenAny(_changesService.GetLatestChanges(), Task.Delay(MaximumLoadTime)).ConfigureAwait(false);
                Refreshing = false;
            }
        }

        public bool Refreshing
        {
            get => _refreshing;
            set => this.RaiseAndSetIfChanged(ref _refreshing, value);
        }

        public string SelectedNodeId
        {
            get => _selectedNodeId;
            set => this.RaiseAndSetIfChanged(ref _selectedNodeId, value);
        }

        public Node Node
        {
            get => _node;
            set => this.RaiseAndSetIfChanged(ref _node, value);
        }

        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public string SelectLocationText { get; set; }

        /// <summary>
        /// Read by ResizePathNodes when the first get-changes event arrives; setting it raises no
        /// notification.
        /// </summary>
        public NodeBranch SelectedNodeBranch { get; set; }

        /// <summary>
        /// The event subscription is released only on explicit disposal, before the base class
        /// cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _getChangesEventSubscription.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
