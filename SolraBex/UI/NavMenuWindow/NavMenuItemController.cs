/*
 * Builds one navigation entry from a menu item view model. The constructor creates a
 * NavMenuItemView with the item's text, tooltip and icon, exposes it as the controller's view, and
 * subscribes to the view model's Collapsed, Selected and BadgeState values. Each subscription runs
 * on the main thread scheduler and pushes the value into the view. The subscriptions are held in
 * one CompositeDisposable released when the controller is disposed.
 */
using AppKit;
using Foundation;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.NavigationMenu;
using CoreGraphics;
using JetBrains.Annotations;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.NavMenuWindow
{
   public class NavMenuItemController : NSViewController
   {
      CompositeDisposable _scope;
      private readonly MenuItemViewModel _viewModel;

      public NavMenuItemController(MenuItemViewModel viewModel)
      {
         if (viewModel == null)
         {
            throw new ArgumentNullException(nameof(viewModel));
         }

         _viewModel = viewModel;
         _scope = new CompositeDisposable();

         // Text and Icon are copied once; only Collapsed, Selected and BadgeState are observed
         // afterwards.
         View = new NavMenuItemView() { Title = viewModel.Text, ToolTip = viewModel.Text, Icon = viewModel.Icon };

         // Sets the base property too, so AppKit hosts the same instance that the typed View
         // property returns.
         base.View = View;

         this.WireEvents();
      }

      #region Public Properties

      public new NavMenuItemView View { get; }

      #endregion Public Properties
      #region Private Methods

      private void WireEvents()
      {
         // Values are moved to the main thread scheduler before touching the view, since AppKit
         // views are updated on the main thread.
         _viewModel.ObservableForPropertyValue(x => x.Collapsed)
             .ObserveOn(RxApp.MainThreadScheduler)
             .Where(_ => View != null)
             .Subscribe(enable => { View.Collapsed = enable; }).WithScope(this._scope);

         _viewModel.ObservableForPropertyValue(x => x.Selected)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Where(_ => View != null)
            .Subscribe(enable => {
               View.Selected = enable;
            }).WithScope(this._scope);

         _viewModel.ObservableForPropertyValue(x => x.BadgeState)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Where(_ => View != null)
            .Subscribe(badgeState => {
               // Maps each badge state to a fill color; a value not listed leaves the current
               // color unchanged.
               switch (badgeState)
               {
                  case BadgeState.None:
                     View.BadgeBackgroundColor = NSColor.Clear;
                     break;
                  case BadgeState.Error:
                     View.BadgeBackgroundColor = NSColor.Red;
                     break;
                  case BadgeState.Activity:
                     View.BadgeBackgroundColor = NSColor.Cyan;
                     break;
                  case BadgeState.NewFeature:
                     View.BadgeBackgroundColor = NSColor.Yellow;
                     break;
               }}).WithScope(this._scope);
      }

      #endregion
      #region Disposable
      protected override void Dispose(bool disposing)
      {   
         if (disposing)
         {
            // The subscriptions are disposed before the view, so no late value reaches a disposed
            // view.
            this._scope?.Dispose();
            this.View?.Dispose();
         }

         _scope = null;

         base.Dispose(disposing);
      }
      #endregion
   }
}
