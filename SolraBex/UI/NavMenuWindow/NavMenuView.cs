/*
 * Builds the vertical navigation menu from three parts: a top stack of menu items, a bottom stack
 * of action items and a collapse button in the bottom-right corner. Each item is the view of a
 * NavMenuItemController. Its clicks are relayed through one subject as the item's view model, so a
 * single OnMenuItemClick subscriber handles every item. A sync item can be inserted at a fixed
 * position in the top stack and removed again at run time. Initialize must create the collapse
 * button before the stacks, because the action stack's bottom edge is pinned to it.
 */
using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.NavigationMenu;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.UI.NavMenuWindow
{
    public class NavMenuView : NSView
    {
        /// <summary>
        /// Zero-based position in the top stack where the sync item is inserted, making it the
        /// fourth view there.
        /// </summary>
        private const int SyncMenuItemIndex = 3;

        /// <summary>
        /// Relays every item click, including clicks on the sync item, as the clicked item's view
        /// model.
        /// </summary>
        private readonly Subject<MenuItemViewModel> _menuItemClick;

        private NSStackView _menuItemStackView;
        private NSStackView _actionItemStackView;
        private NavMenuItemView _syncMenuItemButton;
        private DriveButton _collapseButton;
        /// <summary>
        /// Kept so RemoveSyncMenuItemButton can remove exactly the constraints that were added with
        /// the sync item.
        /// </summary>
        private NSLayoutConstraint[] _syncMenuItemConstraints;

        public NavMenuView()
        {
            _menuItemClick = new Subject<MenuItemViewModel>();
            Initialize();
        }

        public IObservable<MenuItemViewModel> OnMenuItemClick => _menuItemClick;
        public IObservable<Unit> CollapseButtonClick => _collapseButton?.AsObservable();

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(UIExtensions.NavMenuCloudDriveDarkBlue);

            // Order matters: InitializeMenuItems pins the action stack's bottom 15 points above
            // the collapse button, so the button must already exist.
            InitCollapsedButton();
            InitializeMenuItems();
        }

        /// <summary>
        /// Appends an item to the top stack in call order; the item starts in its view model's
        /// collapsed state.
        /// </summary>
        public void CreateAndAddMenuItemButton([NotNull] MenuItemViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));

            var controller = new NavMenuItemController(viewModel);
            var menuItemButton = controller.View;
            menuItemButton.Collapsed = viewModel.Collapsed;

            // The subscription handle is discarded, so this class never unsubscribes it; clicks
            // are delivered on the main-thread scheduler.
            _ = menuItemButton.ButtonClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { _menuItemClick.OnNext(viewModel); });

            _menuItemStackView.AddArrangedSubview(menuItemButton);
            // Pinning both edges makes each item as wide as the stack; with the stack's Leading
            // alignment alone, items would keep their own width.
            _menuItemStackView.AddConstraints(NSLayoutConstraint.Create(
                    menuItemButton,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _menuItemStackView,
                    NSLayoutAttribute.Leading,
                    1,
                    0),
                NSLayoutConstraint.Create(
                    menuItemButton,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    _menuItemStackView,
                    NSLayoutAttribute.Trailing,
                    1,
                    0));
        }

        /// <summary>
        /// Works like CreateAndAddMenuItemButton but appends to the bottom action stack.
        /// </summary>
        public void CreateAndAddActionItemButton([NotNull] MenuItemViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel));

            var controller = new NavMenuItemController(viewModel);
            var menuItemButton = controller.View;
            menuItemButton.Collapsed = viewModel.Collapsed;

            _ = menuItemButton.ButtonClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { _menuItemClick.OnNext(viewModel); });

            _actionItemStackView.AddArrangedSubview(menuItemButton);
            _actionItemStackView.AddConstraints(NSLayoutConstraint.Create(
                    menuItemButton,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _actionItemStackView,
                    NSLayoutAttribute.Leading,
                    1,
                    0),
                NSLayoutConstraint.Create(
                    menuItemButton,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    _actionItemStackView,
                    NSLayoutAttribute.Trailing,
                    1,
                    0));
        }

        /// <summary>
        /// Both directions are idempotent: a second enable keeps the existing item, and a disable
        /// with no item does nothing. vm is only read when enable is true and no sync item exists
        /// yet.
        /// </summary>
        public void ToggleSyncMenuItem(bool enable, [CanBeNull] MenuItemViewModel vm)
        {
            if (enable)
            {
                CreateAndInsertSyncMenuItemButton(vm);
            }
            else
            {
                RemoveSyncMenuItemButton();
            }

            // Marks the view for redraw after the stack contents change.
            NeedsDisplay = true;
        }

        /// <summary>
        /// The icon shows what the next click does: the expand icon while collapsed, otherwise the
        /// collapse icon. Until the first call, the button shows the sync icon set in
        /// InitCollapsedButton.
        /// </summary>
        public void ToggleCollapseButtonImage(bool collapse)
        {
            if (collapse)
            {
                _collapseButton.Image = Images.Assets[ImageType.NavMenuItemExpand];
            }
            else
            {
                _collapseButton.Image = Images.Assets[ImageType.NavMenuItemCollapse];
            }
        }

        private void InitializeMenuItems()
        {
            // The top stack sits 15 points from the top and leading edges and 5 points from the
            // trailing edge, with items spaced 15 points apart.
            _menuItemStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_menuItemStackView),
                Alignment = NSLayoutAttribute.Leading,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 15
            };

            AddSubview(_menuItemStackView);

            AddConstraints(
                NSLayoutConstraint.Create(
                    _menuItemStackView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Top,
                    1,
                    15),

                NSLayoutConstraint.Create(
                    _menuItemStackView,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1,
                    15),

                NSLayoutConstraint.Create(
                    _menuItemStackView,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Trailing,
                    1,
                    -5));

            _actionItemStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_actionItemStackView),
                Alignment = NSLayoutAttribute.Leading,
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                Spacing = 15
            };

            AddSubview(_actionItemStackView);

            // The action stack is anchored 15 points above the collapse button, while its top only
            // has to stay at least 15 points below the top stack.
            AddConstraints(
                NSLayoutConstraint.Create(
                    _actionItemStackView,
                    NSLayoutAttribute.Top,
                    NSLayoutRelation.GreaterThanOrEqual,
                    _menuItemStackView,
                    NSLayoutAttribute.Bottom,
                    1,
                    15),

                NSLayoutConstraint.Create(
                    _actionItemStackView,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Leading,
                    1,
                    15),

                NSLayoutConstraint.Create(
                    _actionItemStackView,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Trailing,
                    1,
                    -5),

                NSLayoutConstraint.Create(
                    _actionItemStackView,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    _collapseButton,
                    NSLayoutAttribute.Top,
                    1,
                    -15)
            );
        }

        private void InitCollapsedButton()
        {
            // A 22 by 22 point image button placed 15 points above the bottom edge and 5 points in
            // from the trailing edge.
            _collapseButton = DriveButton.ImageButton(Images.Assets[ImageType.NavMenuItemSync], new CGSize(22, 22));

            AddSubview(_collapseButton);

            AddConstraints(
                NSLayoutConstraint.Create(
                    _collapseButton,
                    NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Bottom,
                    1,
                    -15),

                NSLayoutConstraint.Create(
                    _collapseButton,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    this,
                    NSLayoutAttribute.Trailing,
                    1,
                    -5)
            );
        }

        /// <summary>
        /// Returns early if a sync item is already shown, so repeated enables never add a second
        /// one.
        /// </summary>
        private void CreateAndInsertSyncMenuItemButton([NotNull] MenuItemViewModel vm)
        {
            if (_syncMenuItemButton != null)
            {
                return;
            }

            var controller = new NavMenuItemController(vm);
            _syncMenuItemButton = controller.View;
            _syncMenuItemButton.Collapsed = vm.Collapsed;

            _ = _syncMenuItemButton.ButtonClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => { _menuItemClick.OnNext(vm); });

            // Inserted at SyncMenuItemIndex in the top gravity area, with constraints that stretch
            // it to the stack's width like the other items.
            _menuItemStackView.InsertView(_syncMenuItemButton, SyncMenuItemIndex, NSStackViewGravity.Top);

            _menuItemStackView.AddConstraints(_syncMenuItemConstraints = new[]
            {
                NSLayoutConstraint.Create(
                    _syncMenuItemButton,
                    NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal,
                    _menuItemStackView,
                    NSLayoutAttribute.Leading,
                    1,
                    0),

                NSLayoutConstraint.Create(
                    _syncMenuItemButton,
                    NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal,
                    _menuItemStackView,
                    NSLayoutAttribute.Trailing,
                    1,
                    0)
            });
        }

        /// <summary>
        /// Removes the stored constraints first, then the view, then disposes it; clearing the
        /// field lets a later enable create a fresh item.
        /// </summary>
        private void RemoveSyncMenuItemButton()
        {
            if (_syncMenuItemButton == null)
            {
                return;
            }

            if (_syncMenuItemConstraints != null)
            {
                _menuItemStackView.RemoveConstraints(_syncMenuItemConstraints);
            }

            _menuItemStackView.RemoveView(_syncMenuItemButton);
            _syncMenuItemButton?.Dispose();
            _syncMenuItemButton = null;
        }

        /// <summary>
        /// Disposes every item view in both stacks, including a sync item that is still shown,
        /// before removing the items and disposing the stacks themselves. The stack fields are
        /// cleared even when disposing is false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var view in _menuItemStackView.Subviews)
                {
                    view?.Dispose();
                }

                _menuItemStackView.RemoveAllSubviews();
                _menuItemStackView?.Dispose();

                foreach (var view in _actionItemStackView.Subviews)
                {
                    view?.Dispose();
                }

                _actionItemStackView.RemoveAllSubviews();
                _actionItemStackView?.Dispose();
            }

            _menuItemStackView = null;
            _actionItemStackView = null;

            base.Dispose(disposing);
        }
    }
}
