/*
 * Shows an account's storage use: a manage-storage link, a usage line with a help icon, a colored
 * usage bar, and in full mode an upgrade button. The constructor builds the subviews in one of two
 * layouts and then wires events. Changes to three IAccountInfo properties rerun
 * UpdateQuotaUsageView on the main thread, which refreshes texts, visibility, bar fraction and bar
 * color. The link and the upgrade button publish a manage-storage intent. The help icon opens a
 * transient popover around the nested QuotaHelpViewController, which is rebuilt on each click and
 * released when the popover closes. Every subscription sits in _scope, which Dispose releases.
 */
using System;
using AppKit;
using CoreGraphics;
using ObjCRuntime;
using Amazon.CloudDrive.UI.Helpers;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Resources;
using Foundation;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Intents;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Controls
{
    public class QuotaUsageView : NSView, INSPopoverDelegate
    {
        /// <summary>
        /// Static, so the icon is looked up once and shared by every instance.
        /// </summary>
        private static readonly NSImage QuotaHelpIcon = NSImage.ImageNamed("help-icon-white16");

        /// <summary>
        /// Source of every text, quota number and flag the view shows; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly IAccountInfo _accountInfo;
        /// <summary>
        /// Holds the subscriptions made in WireEvents so Dispose can end them together.
        /// </summary>
        private CompositeDisposable _scope;
        private DriveButton _manageStorageHyperLink;
        /// <summary>
        /// Only created in full mode; it stays null when minified, which is why later code
        /// null-checks it.
        /// </summary>
        private DriveButton _upgradeNowButton;
        private NSTextField _usageTextView;
        private DriveButton _quotaInfoImageButton;
        private SquareProgressIndicator _storageUsageBar;
        private QuotaHelpViewController _quotaHelpViewController;
        /// <summary>
        /// The popover and its controller are replaced together on each help click and nulled
        /// together in DidClose.
        /// </summary>
        private NSPopover _quotaHelpViewPopover;
        private NSStackView _quotaStackView;

        public QuotaUsageView(IAccountInfo accountInfo, bool minified)
        {
            // The account object is checked before anything is built, because AddSubViews and
            // WireEvents both read from it.
            Guard.ArgumentNotNull(accountInfo, nameof(accountInfo));
            _accountInfo = accountInfo;
            Initialize(minified);
        }

        private void Initialize(bool minified)
        {
            // The subviews must exist before WireEvents runs, since the subscriptions attach to
            // the buttons it creates.
            TranslatesAutoresizingMaskIntoConstraints = false;
            this.SetBackgroundColor(UIExtensions.WindowChromeColor);
            AddSubViews(minified);
            WireEvents();
        }

        private void AddSubViews(bool minified)
        {
            // The initial title comes from the account; UpdateQuotaUsageView rewrites it whenever
            // the observed properties change.
            _manageStorageHyperLink = DriveButton.HyperlinkButton(_accountInfo.AccountHyperLinkText);
            _manageStorageHyperLink.FontSize = 11.5f;
            _manageStorageHyperLink.NormalTextColor = UIExtensions.TabButtonTextColor;
            _manageStorageHyperLink.HoverTextColor = UIExtensions.TabButtonTextColor;
            _manageStorageHyperLink.TextUnderlineStyle = NSUnderlineStyle.None;

            _usageTextView = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Selectable = false,
                DrawsBackground = false,
                Highlighted = false,
                Bezeled = false,
                Font = NSFont.SystemFontOfSize(10f),
                TextColor = UIExtensions.SecondaryButtonTextColor,
                Identifier = "_usageTextView"
            };

            _quotaInfoImageButton = DriveButton.ImageButton(QuotaHelpIcon, new CGSize(12f, 12f));

            // The bar's range 0 to 1 matches the UsedQuota/Quota fraction set in
            // UpdateQuotaUsageView, which replaces the 0.9 and the color given here. Aqua forces
            // the light appearance whatever the system appearance is.
            _storageUsageBar = new SquareProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Style = NSProgressIndicatorStyle.Bar,
                Indeterminate = false,
                Bezeled = false,
                Identifier = "_storageUsageBar",
                MinValue = 0.0,
                MaxValue = 1.0,
                DoubleValue = 0.9,
                BarHeight = 9.0,
                ProgressColor = UIExtensions.NormalQuotaColor,
                Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua)
            };

            _quotaStackView = new NSStackView()
            {
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Spacing = 6.0f,
                Identifier = "_quotaStackView"
            };

            // Minified layout is one centered column: the link 8pt below the top, the 200pt-wide
            // bar 8pt below the link, then the usage text and help icon 8pt below the bar.
            if (minified)
            {
                _quotaStackView.SetViews(new NSView[] { _usageTextView, _quotaInfoImageButton }, NSStackViewGravity.Leading);

                AddSubview(_manageStorageHyperLink);
                AddSubview(_storageUsageBar);
                AddSubview(_quotaStackView);
                AddConstraints(new[]
                {
                    NSLayoutConstraint.Create(_manageStorageHyperLink, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterX, 1, 0),
                    NSLayoutConstraint.Create(_manageStorageHyperLink, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.Top, 1, 8),

                    NSLayoutConstraint.Create(_storageUsageBar, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterX, 1, 0),
                    NSLayoutConstraint.Create(_storageUsageBar, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        _manageStorageHyperLink, NSLayoutAttribute.Bottom, 1, 8),
                    NSLayoutConstraint.Create(_storageUsageBar, NSLayoutAttribute.Width, NSLayoutRelation.Equal,
                        null, NSLayoutAttribute.NoAttribute, 1, 200),

                    NSLayoutConstraint.Create(_quotaStackView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        _storageUsageBar, NSLayoutAttribute.Bottom, 1, 8),
                    NSLayoutConstraint.Create(_quotaStackView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterX, 1, 0),
                });
            }
            else
            {
                // Full mode places the upgrade button exactly where the link sits (leading 24,
                // vertically centered); UpdateQuotaUsageView shows only one of the two, based on
                // ShouldShowUpgradeOption.
                _upgradeNowButton = DriveButton.WhiteButton(Strings.clouddrive_desktop_youraccount_upgradenow_buttontitle);
                _upgradeNowButton.FontSize = 10f;

                // Here the bar is part of the stack, so the stack positions it and only its 200pt
                // width is constrained; the whole row is pinned 24pt from the trailing edge.
                _quotaStackView.SetViews(new NSView[] { _usageTextView, _quotaInfoImageButton, _storageUsageBar }, NSStackViewGravity.Leading);

                AddSubview(_manageStorageHyperLink);
                AddSubview(_upgradeNowButton);
                AddSubview(_quotaStackView);
                AddConstraints(new[]
                {
                    NSLayoutConstraint.Create(_manageStorageHyperLink, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.Leading, 1, 24),
                    NSLayoutConstraint.Create(_manageStorageHyperLink, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterY, 1, 0),

                    NSLayoutConstraint.Create(_upgradeNowButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.Leading, 1, 24),
                    NSLayoutConstraint.Create(_upgradeNowButton, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterY, 1, 0),

                    NSLayoutConstraint.Create(_storageUsageBar, NSLayoutAttribute.Width, NSLayoutRelation.Equal,
                        null, NSLayoutAttribute.NoAttribute, 1, 200),

                    NSLayoutConstraint.Create(_quotaStackView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.Trailing, 1, -24),
                    NSLayoutConstraint.Create(_quotaStackView, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal,
                        this, NSLayoutAttribute.CenterY, 1, 0),
                });
            }
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();
            // A change to any of Available, Quota or AccountHyperLinkText becomes a unit event, so
            // each one triggers a full recompute instead of a per-field update. ObserveOn moves
            // the work to the main thread, where AppKit views must be touched.
            Observable.Merge(
                _accountInfo.ObservableForPropertyValue(x => x.Available).ToUnit(),
                _accountInfo.ObservableForPropertyValue(x => x.Quota).ToUnit(),
                _accountInfo.ObservableForPropertyValue(x => x.AccountHyperLinkText).ToUnit()
            ).ObserveOn(RxApp.MainThreadScheduler).
                Subscribe(_ => UpdateQuotaUsageView()).
                WithScope(_scope);

            // check if it is white button first
            _upgradeNowButton?.AsObservable().
                PublishIntent(() => new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage)).
                WithScope(_scope);

            // The link and the upgrade button publish the same manage-storage intent, so whichever
            // one is visible leads to the same place.
            _manageStorageHyperLink.AsObservable().
                PublishIntent(() => new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage)).
                WithScope(_scope);

            // A help-icon click builds and shows the popover on the main thread.
            _quotaInfoImageButton.AsObservable().
                ObserveOn(RxApp.MainThreadScheduler).
                Subscribe(_ => ShowQuotaHelpPopover()).
                WithScope(_scope);
        }

        private void UpdateQuotaUsageView()
        {
            // The link and the upgrade button have opposite visibility. In minified mode there is
            // no button, so when the upgrade option is on, the link is hidden and nothing takes
            // its place.
            _manageStorageHyperLink.Title = _accountInfo.AccountHyperLinkText;
            _manageStorageHyperLink.Hidden = _accountInfo.ShouldShowUpgradeOption;
            if (_upgradeNowButton != null)
            {
                _upgradeNowButton.Hidden = !_accountInfo.ShouldShowUpgradeOption;
            }

            // Prime accounts use their own format string; otherwise the standard usage format
            // applies.
            var quotaFormat = Strings.clouddrive_desktop_youraccount_usageformat;
            if (_accountInfo.HasPrimeBenefit)
            {
                quotaFormat = Strings.clouddrive_desktop_yourprimeaccount_usageformat;
            }

            // The first format argument is null, so the formatted used size and total size fill
            // indices 1 and 2 of the format string.
            _usageTextView.StringValue = string.Format(quotaFormat, null,
                FileSize.ToString(_accountInfo.UsedQuota), FileSize.ToString(_accountInfo.Quota));

            // Floating-point division gives the bar's fraction: 45 GB used of a 100 GB quota gives
            // 0.45. A zero quota yields infinity or NaN instead of an exception.
            _storageUsageBar.DoubleValue = (double)_accountInfo.UsedQuota / _accountInfo.Quota;

            // The near-quota check comes first, so if both flags are set the bar shows the
            // near-quota color, not the over-quota one.
            if (_accountInfo.IsNearQuota)
            {
                _storageUsageBar.ProgressColor = UIExtensions.NearQuotaColor;
            }
            else if (_accountInfo.IsOverQuota)
            {
                _storageUsageBar.ProgressColor = UIExtensions.OverQuotaColor;
            }
            else
            {
                _storageUsageBar.ProgressColor = UIExtensions.NormalQuotaColor;
            }
        }

        private void ShowQuotaHelpPopover()
        {
            // Any previous controller and popover are released before new ones are built, so each
            // click shows fresh texts from the current account state.
            _quotaHelpViewController?.Dispose();
            _quotaHelpViewPopover?.Dispose();

            _quotaHelpViewController = new QuotaHelpViewController
            {
                InfoText = _accountInfo.StorageHelpText,
                InfoSubText = _accountInfo.StorageHelpSubTextHyperLinkText,
                LastUpdatedText = _accountInfo.QuotaLastUpdatedText
            };

            // The content is laid out first so its size is settled before the popover is shown.
            _quotaHelpViewController.View.LayoutSubtreeIfNeeded();
            // Transient closes the popover on an outside click. The weak delegate points back at
            // this view so popoverDidClose reaches DidClose.
            _quotaHelpViewPopover = new NSPopover
            {
                ContentViewController = _quotaHelpViewController,
                Behavior = NSPopoverBehavior.Transient,
                WeakDelegate = this
            };
            _quotaHelpViewPopover.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameAqua));

            // An empty rect anchors the popover to the help icon's bounds, on its MaxY edge.
            _quotaHelpViewPopover.Show(CGRect.Empty, _quotaInfoImageButton, NSRectEdge.MaxYEdge);
        }

        /// <summary>
        /// Runs when the popover closes. It releases the controller and the popover and nulls both
        /// fields, so the next ShowQuotaHelpPopover and Dispose find nothing left to dispose a
        /// second time.
        /// </summary>
        [Export("popoverDidClose:")]
        private void DidClose(NSNotification notification)
        {
            notification?.Dispose();
            _quotaHelpViewController?.Dispose();
            _quotaHelpViewController = null;
            _quotaHelpViewPopover?.Dispose();
            _quotaHelpViewPopover = null;
        }

        /// <summary>
        /// The subscriptions are ended first so no account change or click can reach views that are
        /// being disposed. Native objects are disposed only when disposing is true, but the fields
        /// are nulled either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _manageStorageHyperLink?.Dispose();
                _upgradeNowButton?.Dispose();
                _usageTextView?.Dispose();
                _quotaInfoImageButton?.Dispose();
                _storageUsageBar?.Dispose();
                _quotaHelpViewController?.Dispose();
                _quotaHelpViewPopover?.Dispose();
                _quotaStackView?.Dispose();
            }

            _scope = null;
            _manageStorageHyperLink = null;
            _upgradeNowButton = null;
            _usageTextView = null;
            _quotaInfoImageButton = null;
            _storageUsageBar = null;
            _quotaHelpViewController = null;
            _quotaHelpViewPopover = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Popover content with three rows: the info text, a hyperlink, and the last-updated text.
        /// Its three properties read and write the controls directly, so they work only after the
        /// constructor has built them.
        /// </summary>
        private class QuotaHelpViewController : NSViewController
        {
            private CompositeDisposable _scope;
            private NSTextField _quotaInfoTextView;
            private NSTextField _lastUpdatedTextView;
            private DriveButton _quotaHelpSupportedTypeHyperLink;

            /// <summary>
            /// CreateAndAddViews has to run before WireEvents, which subscribes to the hyperlink it
            /// creates.
            /// </summary>
            public QuotaHelpViewController()
            {
                _scope = new CompositeDisposable();
                CreateAndAddViews();
                WireEvents();
            }

            public string InfoText
            {
                get
                {
                    return _quotaInfoTextView.StringValue;
                }
                set
                {
                    _quotaInfoTextView.StringValue = value;
                }
            }

            public string InfoSubText
            {
                get
                {
                    return _quotaHelpSupportedTypeHyperLink.Title;
                }
                set
                {
                    _quotaHelpSupportedTypeHyperLink.Title = value;
                }
            }

            public string LastUpdatedText
            {
                get
                {
                    return _lastUpdatedTextView.StringValue;
                }
                set
                {
                    _lastUpdatedTextView.StringValue = value;
                }
            }

            /// <summary>
            /// Top to bottom the rows are chained with 5pt and 2pt gaps down to a 5pt bottom
            /// margin. That chain, plus the info text's 400pt maximum width, decides the view's
            /// size.
            /// </summary>
            private void CreateAndAddViews()
            {
                View = new NSView
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Identifier = nameof(QuotaHelpViewController)
                };

                _quotaInfoTextView = new NSTextField
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Editable = false,
                    Selectable = false,
                    DrawsBackground = false,
                    Highlighted = false,
                    Bezeled = false,
                    Font = NSFont.SystemFontOfSize(12f),
                    TextColor = UIExtensions.NormalFontColor,
                    Identifier = "_quotaInfoTextView"
                };

                _quotaHelpSupportedTypeHyperLink = new DriveButton();
                _quotaHelpSupportedTypeHyperLink.SetHyperlinkStyle();
                _quotaHelpSupportedTypeHyperLink.Title = InfoSubText;
                _quotaHelpSupportedTypeHyperLink.FontSize = 10f;
                _quotaHelpSupportedTypeHyperLink.NormalTextColor = UIExtensions.CloudDriveBlue;
                _quotaHelpSupportedTypeHyperLink.HoverTextColor = UIExtensions.CloudDriveBlue;

                _lastUpdatedTextView = new NSTextField
                {
                    TranslatesAutoresizingMaskIntoConstraints = false,
                    Editable = false,
                    Selectable = false,
                    DrawsBackground = false,
                    Highlighted = false,
                    Bezeled = false,
                    Font = NSFont.SystemFontOfSize(10f),
                    TextColor = UIExtensions.NormalFontColor,
                    Identifier = "_lastUpdatedTextView"
                };

                View.AddSubview(_quotaInfoTextView);
                View.AddSubview(_quotaHelpSupportedTypeHyperLink);
                View.AddSubview(_lastUpdatedTextView);
                View.AddConstraints(new[]
                {
                    NSLayoutConstraint.Create(_quotaInfoTextView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal,
                        View, NSLayoutAttribute.Leading, 1, 5),
                    NSLayoutConstraint.Create(_quotaInfoTextView, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual,
                        View, NSLayoutAttribute.Trailing, 1, -5),
                    NSLayoutConstraint.Create(_quotaInfoTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        View, NSLayoutAttribute.Top, 1, 5),
                    NSLayoutConstraint.Create(_quotaInfoTextView, NSLayoutAttribute.Width, NSLayoutRelation.LessThanOrEqual,
                        null, NSLayoutAttribute.NoAttribute, 1, 400),

                    NSLayoutConstraint.Create(_quotaHelpSupportedTypeHyperLink, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        _quotaInfoTextView, NSLayoutAttribute.Bottom, 1, 2),
                    NSLayoutConstraint.Create(_quotaHelpSupportedTypeHyperLink, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                        View, NSLayoutAttribute.CenterX, 1, 0),

                    NSLayoutConstraint.Create(_lastUpdatedTextView, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        _quotaHelpSupportedTypeHyperLink, NSLayoutAttribute.Bottom, 1, 2),
                    NSLayoutConstraint.Create(_lastUpdatedTextView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal,
                        View, NSLayoutAttribute.Bottom, 1, -5),
                    NSLayoutConstraint.Create(_lastUpdatedTextView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal,
                        View, NSLayoutAttribute.CenterX, 1, 0),
                });
            }

            /// <summary>
            /// Clicking the hyperlink publishes an intent for the supported-types help link.
            /// </summary>
            private void WireEvents()
            {
                _scope = new CompositeDisposable();
                _quotaHelpSupportedTypeHyperLink.AsObservable().PublishIntent(() => new LaunchCloudDriveLinkIntent(CloudDriveLink.SupportedTypesHelp)).
                    WithScope(_scope);
            }

            /// <summary>
            /// Subscriptions are ended before the controls they observe are disposed; the fields
            /// are nulled even when not disposing.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _scope?.Dispose();
                    _quotaInfoTextView?.Dispose();
                    _quotaHelpSupportedTypeHyperLink?.Dispose();
                    _lastUpdatedTextView?.Dispose();
                }
                _quotaInfoTextView = null;
                _quotaHelpSupportedTypeHyperLink = null;
                _lastUpdatedTextView = null;
                _scope = null;

                base.Dispose(disposing);
            }
        }
    }
}
