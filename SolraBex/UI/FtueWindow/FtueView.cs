/*
 * Lays out the onboarding window's content: a page area on top and a fixed-height footer holding a
 * link-style secondary button on the left and a primary button on the right. The footer and
 * buttons are built once at construction. UpdateState sets each button's visibility, title and
 * image from the current page's actions, then swaps the page content. Button clicks are exposed as
 * observables for the controller to route back into the state, and Dispose releases the page, its
 * subscription and the footer.
 */
using System;
using System.Reactive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.FtueWindow.Pages;
using AppKit;
using CoreGraphics;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public class FtueView : NSView
    {
        /// <summary>
        /// Subscription to the Welcome page's learn-more clicks; replaced each time the page is
        /// rebuilt.
        /// </summary>
        private IDisposable _learnMoreSubscription;
        private NSViewController _pageViewController;
        private NSView _pageView;
        /// <summary>
        /// Constraints that pin the current page; kept so the next page swap can remove exactly
        /// these.
        /// </summary>
        private NSLayoutConstraint[] _pageViewConstraints;
        private NSView _footerView;
        private DriveButton _secondaryActionButton;
        private DriveButton _primaryActionButton;

        public FtueView() : base()
        {
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            AddSubviews();
        }

        private void AddSubviews()
        {
            _footerView = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_footerView)
            };

            _footerView.SetBackgroundColor(UIExtensions.WindowChromeDarkColor);

            // Buttons start with an empty title; UpdateState fills in the text for each page.
            _secondaryActionButton = DriveButton.HyperlinkButton(string.Empty);
            _secondaryActionButton.FontSize = 13;
            _secondaryActionButton.TextUnderlineStyle = NSUnderlineStyle.None;
            _secondaryActionButton.NormalTextColor = _secondaryActionButton.HoverTextColor = UIExtensions.WhiteButtonColor;
            _secondaryActionButton.ImageSize = new CGSize(6.5f, 12f);

            _primaryActionButton = DriveButton.PrimaryButton(string.Empty);
            _primaryActionButton.FontSize = 13;
            _primaryActionButton.ImageSize = new CGSize(6.5f, 12f);
            _footerView.AddSubview(_secondaryActionButton);
            _footerView.AddSubview(_primaryActionButton);

            AddSubview(_footerView);

            // The footer spans the full width at the bottom and is 51 points tall. The buttons sit
            // 20 points in from its left and right edges, centred vertically. The page constraints
            // added later tie the page's bottom to the footer's top.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_footerView, NSLayoutAttribute.Height,
                    NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 51),
                NSLayoutConstraint.Create(_secondaryActionButton, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Leading, 1, 20),
                NSLayoutConstraint.Create(_secondaryActionButton, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.CenterY, 1, 0),
                NSLayoutConstraint.Create(_primaryActionButton, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Trailing, 1, -20),
                NSLayoutConstraint.Create(_primaryActionButton, NSLayoutAttribute.CenterY,
                    NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.CenterY, 1, 0)
            });
        }

        private void UpdatePage([NotNull] FtueWindowViewModel vm)
        {
            // Tears down the previous page before building the new one. Its constraints, the
            // learn-more subscription, the view and any view controller are removed and disposed,
            // so repeated page changes do not pile up views or subscriptions.
            if (_pageViewConstraints != null)
            {
                RemoveConstraints(_pageViewConstraints);
            }

            _learnMoreSubscription?.Dispose();

            _pageViewConstraints = null;
            _pageView?.RemoveFromSuperview();
            _pageView?.Dispose();
            _pageView = null;
            _pageViewController?.Dispose();
            _pageViewController = null;

            switch (vm.State.Page)
            {
                case FtuePage.Welcome:
                    {
                        // Learn-more clicks on the welcome page run the view model's command,
                        // which records a metric and opens a web link.
                        var welcomePage = new WelcomePage();
                        _learnMoreSubscription = welcomePage.OnLearnMoreClicked
                            .Subscribe(_ => vm.LearnMoreAboutPhotosCommand.Execute(null));
                        _pageView = welcomePage;
                        break;
                    }
                case FtuePage.ConfigureDefaultFolders:
                    {
                        // The folder page has its own view controller bound to the same view
                        // model. It is kept in a field so it can be disposed on the next swap or
                        // with this view.
                        _pageViewController = new ConfigureDefaultFoldersPageViewController(vm);
                        _pageView = _pageViewController.View;
                        break;
                    }
            }

            AddSubview(_pageView);

            // The page fills the area from the top and sides of this view down to the top of the
            // footer.
            AddConstraints(_pageViewConstraints = new[]
            {
                NSLayoutConstraint.Create(_pageView, NSLayoutAttribute.Leading,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_pageView, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_pageView, NSLayoutAttribute.Bottom,
                    NSLayoutRelation.Equal, _footerView, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_pageView, NSLayoutAttribute.Trailing,
                    NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0)
            });
        }

        [CanBeNull]
        public IObservable<Unit> OnPrimaryActionInvoked => _primaryActionButton?.AsObservable();

        [CanBeNull]
        public IObservable<Unit> OnSecondaryActionInvoked => _secondaryActionButton?.AsObservable();

        public void UpdateState([NotNull] FtueWindowViewModel vm)
        {
            Guard.ArgNotNull(vm, nameof(vm));

            // Reads both actions from the state's Pages entry for the current page; SetupPages
            // creates entries for Welcome and ConfigureDefaultFolders.
            var primaryAction = vm.State.Pages[vm.State.Page].PrimaryAction;
            var secondaryAction = vm.State.Pages[vm.State.Page].SecondaryAction;

            // A page with no action for a slot hides that button. For example, the folder page has
            // no secondary action, so only the primary button stays visible.
            if (primaryAction == null)
            {
                _primaryActionButton.Hidden = true;
            }
            else
            {
                _primaryActionButton.Hidden = false;
                _primaryActionButton.Title = primaryAction.ActionString ?? string.Empty;
                // An image is loaded by name only when one is given; otherwise any image left from
                // the previous page is cleared.
                _primaryActionButton.Image = string.IsNullOrEmpty(primaryAction.ActionImageName)
                    ? null
                    : NSImage.ImageNamed(primaryAction.ActionImageName);
            }

            if (secondaryAction == null)
            {
                _secondaryActionButton.Hidden = true;
            }
            else
            {
                _secondaryActionButton.Hidden = false;
                _secondaryActionButton.Title = secondaryAction.ActionString ?? string.Empty;
                _secondaryActionButton.Image = string.IsNullOrEmpty(secondaryAction.ActionImageName)
                    ? null
                    : NSImage.ImageNamed(secondaryAction.ActionImageName);
            }

            UpdatePage(vm);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _learnMoreSubscription?.Dispose();
                _pageView?.RemoveFromSuperview();
                _pageView?.Dispose();
                _footerView?.RemoveAllSubviews();
                _footerView?.Dispose();
                _secondaryActionButton?.Dispose();
                _primaryActionButton?.Dispose();
                _pageViewController?.Dispose();
            }

            // Fields are cleared on both dispose paths, so the button observables above return
            // null afterwards.
            _learnMoreSubscription = null;
            _footerView = null;
            _secondaryActionButton = null;
            _primaryActionButton = null;
            _pageView = null;
            _pageViewController = null;

            base.Dispose(disposing);
        }
    }
}
