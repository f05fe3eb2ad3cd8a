/*
 * Hosts the home tab's carousel of delighter cards. LoadView builds the carousel view from the
 * view model given at construction and then runs ViewDidLoad right away. ViewDidLoad registers
 * four item classes, each under the string identifier used to request it.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    using System;
    using AppKit;
    using Amazon.CloudDrive.UI.DriveWindow.HomeTab;
    using Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews.Delighters;

    public class DelightersCarouselViewController : NSViewController
    {
        readonly DelightersViewModel _delightersViewModel;

        public DelightersCarouselViewController(DelightersViewModel delightersViewModel)
        {
            this._delightersViewModel = delightersViewModel ?? throw new ArgumentNullException(nameof(delightersViewModel));
        }

        /// <summary>
        /// Typed access to base.View; it yields null when the view is not a DelightersCarouselView.
        /// </summary>
        public new DelightersCarouselView View => base.View as DelightersCarouselView;

        public override void LoadView()
        {
            base.View = new DelightersCarouselView(this._delightersViewModel);
            this.ViewDidLoad();
        }

        /// <summary>
        /// Each class is registered under its identifier before the carousel asks for items, so a
        /// request under one of these identifiers creates the matching class.
        /// </summary>
        public override void ViewDidLoad()
        {
            //Registering Collection View Cells
            this.View.RegisterClassForItem(typeof(ThisDayEmptyCardItem), "ThisDayEmptyCardIdentifier");
            this.View.RegisterClassForItem(typeof(ThisDayCardItem), "ThisDayCardIdentifier");
            this.View.RegisterClassForItem(typeof(StoryCardItem), "StoryCardIdentifier");
            this.View.RegisterClassForItem(typeof(ViewMoreStoriesCardItem), "ViewMoreStoriesCardIdentifier");

            base.ViewDidLoad();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the carousel view together with its controller.
                this.View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
