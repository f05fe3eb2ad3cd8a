/*
 * Draws the macOS header strip of the status popup. It shows a photos icon on the left and a
 * right-aligned horizontal stack holding a home button and an avatar button. The constructor
 * checks its arguments, then sets the appearance and background, builds the subviews with Auto
 * Layout constraints and subscribes to the buttons' click streams. A home click publishes an
 * intent that opens the drive window on the Home screen. An avatar click pops up the app menu
 * beneath the button. Dispose releases the subscriptions and the subviews.
 */
using System;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using AppKit;
using ReactiveUI;
using Splat;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class StatusPopupHeaderView : NSView
    {
        /// <summary>
        /// Resolved once through Splat's Locator when the type is initialized and shared by every
        /// instance. The null-conditional at the menu assignment covers the case where the locator
        /// returns nothing.
        /// </summary>
        private static readonly IMenuBarController MenuBarController = Locator.Current.GetService<MenuBarController>();

        /// <summary>
        /// Static images, loaded once and shared by every header instance.
        /// </summary>
        private static readonly NSImage PhotosIcon = Images.Assets[ImageType.PhotosWhite];
        private static readonly NSImage HomeIcon = Images.Assets[ImageType.NavMenuItemHome];
        private static readonly NSImage AvatarPlaceHolderIcon = Images.Assets[ImageType.AvatarPlaceholder];

        private readonly IAppStatus _appStatus;
        private readonly IAccountInfo _accountInfo;

        private CompositeDisposable _scope;

        private NSImageView _photosIconView;

        private NSStackView _quickAccessStackView;
        private DriveButton _homeTabAccessButton;
        private DriveButton _avatarMenuAccessButton;

        public StatusPopupHeaderView(IAppStatus appStatus, IAccountInfo accountInfo)
        {
            if (appStatus == null) throw new ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            if (accountInfo == null) throw new ArgumentNullException("accountInfo", "[NullGuard] accountInfo is null.");
            _appStatus = appStatus;
            _accountInfo = accountInfo;
            Initialize();
        }

        private void Initialize()
        {
            // With this set to false, the view's size and position come from constraints added by
            // its parent rather than from its frame.
            TranslatesAutoresizingMaskIntoConstraints = false;
            // Forces the light Aqua appearance whatever the system appearance is.
            Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
            this.SetBackgroundColor(UIExtensions.WindowChromeColor);
            AddSubViews();
            WireEvents();
        }

        private void AddSubViews()
        {
            _photosIconView = new NSImageView
            {
                Image = PhotosIcon,
                ImageAlignment = NSImageAlignment.Center,
                ImageScaling = NSImageScale.ProportionallyUpOrDown,
                ImageFrameStyle = NSImageFrameStyle.None,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_photosIconView)
            };

            _quickAccessStackView = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 0,
                Identifier = nameof(_quickAccessStackView)
            };

            // The home icon is 20×20 and the avatar is 30×30, but both buttons use the same 15/10
            // padding.
            _homeTabAccessButton = DriveButton.ImageButton(HomeIcon, new CoreGraphics.CGSize(20, 20));
            _homeTabAccessButton.ToolTip = Strings.clouddrive_desktop_statuswindow_hometabtitle;
            _homeTabAccessButton.HoverBackgroundColor = UIExtensions.TabButtonHoverColor;
            _homeTabAccessButton.VerticalPadding = 15;
            _homeTabAccessButton.HorizontalPadding = 10;

            // A null or empty avatar path uses the placeholder without touching the file system. A
            // non-empty path is loaded into an NSImage, and any exception from that is logged with
            // the path, after which the placeholder is used instead.
            try
            {
                _avatarMenuAccessButton = DriveButton.ImageButton(
                    string.IsNullOrEmpty(_accountInfo.AvatarPath)
                        ? AvatarPlaceHolderIcon
                        : new NSImage(_accountInfo.AvatarPath), new CoreGraphics.CGSize(30, 30));
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to load avatar at '{_accountInfo.AvatarPath}' in {nameof(StatusPopupHeaderView)}");
                _avatarMenuAccessButton = DriveButton.ImageButton(AvatarPlaceHolderIcon, new CoreGraphics.CGSize(30, 30));
            }

            _avatarMenuAccessButton.ToolTip = Strings.clouddrive_desktop_preferences_account_title;
            _avatarMenuAccessButton.HoverBackgroundColor = UIExtensions.TabButtonHoverColor;
            _avatarMenuAccessButton.VerticalPadding = 15;
            _avatarMenuAccessButton.HorizontalPadding = 10;
            _avatarMenuAccessButton.RoundImage = true;
            // If the controller could not be resolved, the button is left with no menu.
            _avatarMenuAccessButton.Menu = MenuBarController?.AppMenu;
            
            // Leading gravity packs the two buttons from the left of the stack, in the order
            // listed.
            _quickAccessStackView.SetViews(
                new NSView[]
                {
                    _homeTabAccessButton,
                    _avatarMenuAccessButton
                }, 
                NSStackViewGravity.Leading);

            AddSubview(_photosIconView);
            AddSubview(_quickAccessStackView);

            // The photos icon is fixed at 57×30, centred vertically and placed 20 points from the
            // leading edge. The stack is centred vertically with its trailing edge 10 points
            // inside the header's, so -10 is the trailing constant. No height is set for the
            // header itself.
            AddConstraints(
                NSLayoutConstraint.Create(_photosIconView, NSLayoutAttribute.Width, NSLayoutRelation.EqualTo, null, NSLayoutAttribute.NoAttribute, 1.0f, 57),
                NSLayoutConstraint.Create(_photosIconView, NSLayoutAttribute.Height, NSLayoutRelation.EqualTo, null, NSLayoutAttribute.NoAttribute, 1.0f, 30),
                NSLayoutConstraint.Create(_photosIconView, NSLayoutAttribute.CenterY, NSLayoutRelation.EqualTo, this, NSLayoutAttribute.CenterY, 1.0f, 0),
                NSLayoutConstraint.Create(_photosIconView, NSLayoutAttribute.Leading, NSLayoutRelation.EqualTo, this, NSLayoutAttribute.Leading, 1.0f, 20),

                NSLayoutConstraint.Create(_quickAccessStackView, NSLayoutAttribute.Trailing, NSLayoutRelation.EqualTo, this, NSLayoutAttribute.Trailing, 1.0f, -10),
                NSLayoutConstraint.Create(_quickAccessStackView, NSLayoutAttribute.CenterY, NSLayoutRelation.EqualTo, this, NSLayoutAttribute.CenterY, 1.0f, 0));
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();
            // Both click handlers are moved to the main thread because they publish UI intents and
            // show AppKit menus.
            _homeTabAccessButton.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    App.EventService.Publish(new ShowDriveWindowIntent(Screen.Home, DriveWindowLaunchSource.FromStatusPopup));
                })
                .WithScope(_scope);
            _avatarMenuAccessButton.AsObservable()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    // X is the button width minus the menu width, which lines up the menu's right
                    // edge with the button's right edge. For example, a 40-wide button and a
                    // 200-wide menu give x = -160. Y is the button height, in the button's own
                    // coordinates.
                    _avatarMenuAccessButton.Menu.PopUpMenu(null,
                        new CoreGraphics.CGPoint(
                            _avatarMenuAccessButton.Bounds.Width - _avatarMenuAccessButton.Menu.Size.Width,
                            _avatarMenuAccessButton.Bounds.Height),
                        _avatarMenuAccessButton);
                })
                .WithScope(_scope);
        }

        /// <summary>
        /// The subscriptions are released first so that no click handler fires on a disposed
        /// button. Fields are nulled whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _photosIconView?.Dispose();
                _homeTabAccessButton?.Dispose();
                _avatarMenuAccessButton?.Dispose();
                // The buttons are detached from the stack before the stack itself is disposed.
                _quickAccessStackView?.RemoveAllSubviews();
                _quickAccessStackView?.Dispose();
            }

            _scope = null;
            _photosIconView = null;
            _homeTabAccessButton = null;
            _avatarMenuAccessButton = null;
            _quickAccessStackView = null;

            base.Dispose(disposing);
        }
    }
}
