/*
 * Builds the navigation menu view from a menu view model. It adds the home, backup and download
 * entries as menu items and the settings entry as an action item. It then wires view events to the
 * view model: a clicked item runs that item's ShowTabCommand, and the collapse button runs
 * ToggleCollapsedCommand. It also watches SyncItem to show or hide the sync entry and watches
 * Collapsed to swap the collapse button image. All subscriptions share one CompositeDisposable
 * released on dispose.
 */
using System;
using Amazon.CloudDrive.Helpers;
using static Amazon.CloudDrive.Resources.Strings;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.NavigationMenu;
using AppKit;
using CoreGraphics;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
namespace Amazon.CloudDrive.UI.NavMenuWindow
{
    public class NavMenuViewController : NSViewController
    {
        private MenuViewModel _viewModel;
        private CompositeDisposable _scope;
        public NavMenuViewController(MenuViewModel viewModel)
        {
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            View = new NavMenuView();
            View.CreateAndAddMenuItemButton(_viewModel.HomeItem);
            View.CreateAndAddMenuItemButton(_viewModel.BackupItem);
            View.CreateAndAddMenuItemButton(_viewModel.DownloadItem);
            View.CreateAndAddActionItemButton(_viewModel.SettingsItem);

            // Sets the base property too, so AppKit hosts the same NavMenuView that the typed View
            // property returns.
            base.View = View;

            // The scope must exist before both wiring methods run, since they add their
            // subscriptions to it.
            _scope = new CompositeDisposable();
            this.WireEvents();
            this.WireClickEvents();
        }

        public new NavMenuView View { get; }

        private void WireClickEvents()
        {
            // The clicked item's own view model runs its ShowTabCommand with a null parameter on
            // the main thread.
            View.OnMenuItemClick.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(vm => { vm.ShowTabCommand.Execute(null); })
                .WithScope(_scope);

            View.CollapseButtonClick.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { _viewModel.ToggleCollapsedCommand.Execute(null); }).WithScope(_scope);
        }

        private void WireEvents()
        {
            // Reads SyncItem at delivery time and shows the sync entry when it is set or hides it
            // when it is null.
            _viewModel.ObservableForPropertyValue(x => x.SyncItem).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => { 
                this.OnSyncItemChanged(_viewModel.SyncItem);
            }).WithScope(_scope);
          
            // Uses the emitted value; a null item hides the sync entry.
            this._viewModel.ObservableForPropertyValue(x => x.SyncItem).ObserveOn(RxApp.MainThreadScheduler).Subscribe(item=> {
                View.ToggleSyncMenuItem(item != null, item);
            }).WithScope(_scope);

           this._viewModel.ObservableForPropertyValue(x => x.Collapsed).ObserveOn(RxApp.MainThreadScheduler)
               .Subscribe(collapse => {
                   // Passes the collapsed flag so the view can pick the matching button image.
                   View.ToggleCollapseButtonImage(collapse);
               }).WithScope(_scope);
        }

        private void OnSyncItemChanged(MenuItemViewModel syncItem)
        {
            View.ToggleSyncMenuItem(syncItem != null, syncItem);
        }

        #region Disposable
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the view, then the subscriptions, and nulls the scope for every call.
                View?.Dispose();
                _scope?.Dispose();
            }

            _scope = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
