/*
 * Creates a ReleaseNotesView from the view model and event service, uses it as its view, and
 * disposes that view along with itself.
 */
using System;
using Amazon.CloudDrive.Services;
using AppKit;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    public class ReleaseNotesViewController : NSViewController
    {
        public ReleaseNotesViewController([NotNull] ReleaseNotesViewModel viewModel, [NotNull] IEventService eventService)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }
            
            base.View = new ReleaseNotesView(viewModel, eventService);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                View?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hides the base View and casts it, so callers get the ReleaseNotesView that the
        /// constructor set.
        /// </summary>
        public new ReleaseNotesView View => (ReleaseNotesView)base.View;
    }
}
