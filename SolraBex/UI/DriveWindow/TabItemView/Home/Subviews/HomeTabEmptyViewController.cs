/*
 * Builds the home tab's empty-state view as soon as the controller is constructed, rather than in
 * LoadView. Browse clicks are forwarded through the main-thread scheduler to the home tab view
 * model's browse-and-backup command. Both the subscription and the view are released in Dispose.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    using System;
    using System.Reactive.Linq;
    using AppKit;
    using ReactiveUI;
    using Amazon.CloudDrive.UI.DriveWindow.HomeTab;

    /// <summary>
    /// A view controller used to display the home tab empty view; clicking browse starts browse and backup.
    /// </summary>
    public class HomeTabEmptyViewController : NSViewController
    {
        readonly HomeTabViewModel _homeTabViewModel;

        IDisposable _scope;

        public HomeTabEmptyViewController(HomeTabViewModel homeTabViewModel)
        {
            this._homeTabViewModel = homeTabViewModel ?? throw new ArgumentNullException(nameof(homeTabViewModel));

            this.Initialize();
        }

        void Initialize()
        {
            base.View = new HomeTabEmptyView();
            // The typed reference is kept in the shadowing View property, so later code reaches
            // HomeTabEmptyView members without casting.
            this.View = base.View as HomeTabEmptyView;

            // If the view exposes no browse observable, _scope stays null and clicks are not
            // forwarded; the command runs with a null parameter.
            this._scope = this.View.OnBrowseClicked?.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                this._homeTabViewModel.BrowseAndBackupCommand.Execute(null);
            });
        }

        public new HomeTabEmptyView View { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._scope?.Dispose();
                this.View?.Dispose();
            }

            this._scope = null;
            this.View = null;

            base.Dispose(disposing);
        }
    }
}
