/*
 * Queues the files named by the --upload command-line option once the customer is signed in. It
 * chooses a photo-and-video import when the start came from AutoPlay, and a general one-time
 * backup upload otherwise.
 */
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Enumeration;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks {
    [RunContext(Frequency = RunFrequency.Always)]
    public class UploadArgStartupTask : StartupTask {
        #region Fields
        private readonly Mutable<IEnumerationService> _enumeratingService;
        private readonly ILogger _logger;
        private readonly IAppStatus _appStatus;
        #endregion

        #region Constructor
        public UploadArgStartupTask(IAppStatus appStatus,
                                    Mutable<IEnumerationService> enumeratingService,
                                    ILogger logger) {
            if(appStatus == null) { throw new System.ArgumentNullException(nameof(appStatus)); }
            if( enumeratingService == null ) { throw new System.ArgumentNullException(nameof(enumeratingService)); }
            if( logger == null ) { throw new System.ArgumentNullException(nameof(logger)); }

            _enumeratingService = enumeratingService;
            _logger = logger;
            _appStatus = appStatus;
        }
        #endregion

        #region Protected Methods
        protected override async Task InternalRun(StartupContext args) {
            // Each guard returns quietly: no signed-in customer, no enumeration service available,
            // or an empty or whitespace path all end the task without error.
            if(!_appStatus.IsCustomerSignedIn) {
                return;
            }

            var enumeratingService = _enumeratingService.TryInvoke();
            if(enumeratingService == null) {
                return;
            }

            if(string.IsNullOrWhiteSpace(args.UploadPath)) {
                _logger.Debug("No upload path passed in from the command line.");
                return;
            }

            var uploadPath = new[] { args.UploadPath };
            // Only an AutoPlay start limits the upload to media; any other source, including none,
            // takes the general path. For example, '--source-autoplay --upload=<path>' takes the
            // import branch.
            var onlyPhotos = args.StartupSource == AppStartupFlags.AutoPlay;
            _logger.Information("Uploading {0} from '{1}' passed in from the command line.", 
                                onlyPhotos ? "photos & videos" : "all files", args.UploadPath);

            if(onlyPhotos) {
                await enumeratingService.OneTimeMediaImport(uploadPath).ConfigureAwait(false);
            } else {
                // Unlike the import call, this one is not awaited, so the task finishes as soon as
                // the method returns.
                enumeratingService.EnumerateOneTimeBackupUploadPaths(uploadPath);
            }
        }
        #endregion
    }
}
