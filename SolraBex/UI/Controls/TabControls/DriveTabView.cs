/*
 * A tab container made of a 67-point bar across the top and an NSTabView with hidden native tabs
 * filling the rest. The bar holds two horizontal stacks: switching buttons pinned to the leading
 * edge and accessory buttons pinned to the trailing edge. Each switching button's Tag is kept
 * equal to its position, which is also the index of its NSTabViewItem, so a click finds the item
 * by Tag. Inserts and removals renumber the following tags to keep that pairing. Clicks and
 * removals publish the newly shown item on TabChangedSubject, while SelectTab changes tabs without
 * publishing.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Helpers;
using AppKit;
using CoreGraphics;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Controls.TabControls
{
    public class DriveTabView : NSView
    {
        [CanBeNull] private NSView _tabBarView;
        [CanBeNull] private NSTabView _tabView;
        [CanBeNull] private NSStackView _tabSwitchingButtons;
        [CanBeNull] private NSStackView _tabAccessoryButtons;
        /// <summary>
        /// Emits the item chosen by a button click or shown after a removal.
        /// </summary>
        [CanBeNull] private Subject<NSTabViewItem> _tabChangedSubject;
        public NSColor TabBackgroundColor { get; set; } = UIExtensions.WindowChromeColor;

        public DriveTabView()
        {
            Initialize();
        }

        public DriveTabView(CGRect frame)
            : base(frame)
        {
            Initialize();
        }

        private void Initialize()
        {
            _tabChangedSubject = new Subject<NSTabViewItem>();

            TranslatesAutoresizingMaskIntoConstraints = false;

            // The order matters: InitializeTabView constrains the tab view's top to _tabBarView's
            // bottom, so the bar must exist first.
            InitializeTabBar();
            InitializeTabView();
        }

        private void InitializeTabBar()
        {
            _tabBarView = new NSView { TranslatesAutoresizingMaskIntoConstraints = false };
            _tabBarView.SetBackgroundColor(TabBackgroundColor);

            _tabSwitchingButtons = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 0
            };
            // The required top and bottom pins added below outrank this priority, so the stack
            // still spans the bar's full height.
            _tabSwitchingButtons.SetHuggingPriority(750, NSLayoutConstraintOrientation.Vertical);

            _tabAccessoryButtons = new NSStackView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
                Spacing = 0
            };
            _tabAccessoryButtons.SetHuggingPriority(750, NSLayoutConstraintOrientation.Vertical);

            _tabBarView.AddSubview(_tabSwitchingButtons);
            _tabBarView.AddSubview(_tabAccessoryButtons);
            AddSubview(_tabBarView);

            // The last constraint lets the switching buttons end anywhere up to the accessory
            // stack's leading edge, so the two groups never overlap and any spare width stays
            // empty between them.
            AddConstraints(new[] {
                NSLayoutConstraint.Create(_tabBarView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_tabBarView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tabBarView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_tabBarView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 67),

                NSLayoutConstraint.Create(_tabSwitchingButtons, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, _tabBarView, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tabSwitchingButtons, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _tabBarView, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_tabSwitchingButtons, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _tabBarView, NSLayoutAttribute.Bottom, 1, 0),

                NSLayoutConstraint.Create(_tabAccessoryButtons, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, _tabBarView, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_tabAccessoryButtons, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _tabBarView, NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_tabAccessoryButtons, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, _tabBarView, NSLayoutAttribute.Bottom, 1, 0),

                NSLayoutConstraint.Create(_tabSwitchingButtons, NSLayoutAttribute.Trailing, NSLayoutRelation.LessThanOrEqual, _tabAccessoryButtons, NSLayoutAttribute.Leading, 1, 0)
            });
        }

        private void InitializeTabView()
        {
            // With the native tab strip hidden, selection changes only through the bar's buttons,
            // SelectTab and RemoveTab.
            _tabView = new NSTabView { TranslatesAutoresizingMaskIntoConstraints = false, TabViewType = NSTabViewType.NoTabsNoBorder };
            AddSubview(_tabView);

            AddConstraints(new[] {
                NSLayoutConstraint.Create(_tabView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _tabBarView, NSLayoutAttribute.Bottom, 1, 0),
                NSLayoutConstraint.Create(_tabView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, this, NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_tabView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, this, NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_tabView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.Bottom, 1, 0)
            });
        }

        private void OnTabSelected(object sender, EventArgs args)
        {
            var button = sender as DriveTabButton;
            var toIndex = button.Tag;

            // Clicking the tab already shown, or a button whose tag is past the last item, does
            // nothing and publishes nothing.
            if (_tabView.IndexOf(_tabView.Selected) == toIndex || toIndex >= _tabView.Count)
                return;

            // For example, with three tabs, clicking the button tagged 2 selects Items[2],
            // highlights that button and publishes Items[2].
            var itemSelected = _tabView.Items[(long) toIndex];
            InnerSelectTab(itemSelected);
            _tabChangedSubject.OnNext(itemSelected);
        }

        private void InnerSelectTab(NSTabViewItem itemSelected)
        {
            nint index;
            // An item that is not in the tab view leaves the current selection as it is.
            if ((index = _tabView.IndexOf(itemSelected)) != NSRange.NotFound)
            {
                _tabView.SelectAt(index);
            }

            // The button is looked up by the item's index used as a Tag; when no view carries that
            // tag, ActivateTabButton receives null and does nothing.
            ActivateTabButton((DriveTabButton)_tabSwitchingButtons.ViewWithTag(index));
        }

        /// <summary>
        /// Sets Selected to true on the given button and to false on every other switching button.
        /// </summary>
        private void ActivateTabButton([CanBeNull] DriveTabButton buttonToActivate)
        {
            if (buttonToActivate == null)
                return;

            foreach (var view in _tabSwitchingButtons.Views)
            {
                (view as DriveTabButton).Selected = view == buttonToActivate;
            }
        }

        /// <summary>
        /// Exposed only as IObservable, so callers can subscribe but cannot push items.
        /// </summary>
        public IObservable<NSTabViewItem> TabChangedSubject => _tabChangedSubject;

        public NSTabViewItem SelectedTab => _tabView.Selected;

        public void AddTab([NotNull] NSTabViewItem item, [NotNull] DriveTabButton tabButton)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), $"[NullGuard] {nameof(item)} is null.");
            }
            if (tabButton == null)
            {
                throw new ArgumentNullException(nameof(tabButton), $"[NullGuard] {nameof(tabButton)} is null.");
            }

            // An item that is already present is ignored, so neither it nor the button is added
            // again.
            if (_tabView.IndexOf(item) != NSRange.NotFound)
                return;

            // The current count is the append position; with two tabs, the new one goes in at
            // index 2.
            nint length = _tabView.Count;

            InsertTab(item, tabButton, (int)length);
        }

        public void InsertTab([NotNull] NSTabViewItem item, [NotNull] DriveTabButton tabButton, int atIndex)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), $"[NullGuard] {nameof(item)} is null.");
            }
            if (tabButton == null)
            {
                throw new ArgumentNullException(nameof(tabButton), $"[NullGuard] {nameof(tabButton)} is null.");
            }

            // The item is inserted before the button checks, so it is added even when the method
            // returns early below.
            _tabView.Insert(item, atIndex);

            var existingButton = _tabSwitchingButtons.ViewWithTag(atIndex);

            // If this exact button already holds that tag, it is already placed and wired, so the
            // click handler is not attached a second time.
            if (existingButton != null && existingButton == tabButton)
                return;

            tabButton.Activated += OnTabSelected;
            tabButton.Tag = atIndex;

            _tabSwitchingButtons.InsertView(tabButton, (nuint)atIndex, NSStackViewGravity.Leading);

            // Buttons after the insertion point move right by one, so their tags are renumbered.
            // Inserting at 1 into buttons tagged 0, 1 and 2 retags the old 1 and 2 as 2 and 3.
            for (var i = atIndex + 1; i < _tabSwitchingButtons.Views.Count(); i++)
            {
                (_tabSwitchingButtons.Views[i] as DriveTabButton).Tag = i;
            }
        }

        public void RemoveTab([NotNull] NSTabViewItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), $"[NullGuard] {nameof(item)} is null.");
            }

            nint index;
            if ((index = _tabView.IndexOf(item)) == NSRange.NotFound)
                return;

            _tabView.Remove(item);
            // The button is found by the item's old index before renumbering; after the loop,
            // another button holds that tag.
            _tabSwitchingButtons.RemoveView(_tabSwitchingButtons.ViewWithTag(index));

            // Tags from the removed position onward move down by one. Removing index 1 from four
            // buttons retags the old 2 and 3 as 1 and 2.
            for (var i = index; i < _tabSwitchingButtons.Views.Count(); i++)
            {
                (_tabSwitchingButtons.Views[(long)i] as DriveTabButton).Tag = i;
            }

            // After any removal, even of a tab that was not shown, the first tab is selected and
            // published. With no tabs left, nothing is selected or published.
            if (_tabView.Count > 0)
            {
                InnerSelectTab(_tabView.Items[0]);
                _tabChangedSubject.OnNext(_tabView.Items[0]);
            }
        }

        /// <summary>
        /// Moves the selection and the highlighted button without publishing to TabChangedSubject.
        /// </summary>
        public void SelectTab([NotNull] NSTabViewItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item), $"[NullGuard] {nameof(item)} is null.");
            }

            InnerSelectTab(item);
        }

        public void InsertAccessoryButton([NotNull] DriveTabButton view, int? atIndex = null)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), $"[NullGuard] {nameof(view)} is null.");
            }

            // Accessory tags track positions within their own stack. A null index appends, so with
            // two accessory buttons the new one gets tag 2.
            var index = atIndex ?? _tabAccessoryButtons.Views.Count();
            var existingButton = _tabAccessoryButtons.ViewWithTag(index);
            // The same duplicate guard as InsertTab: a button already sitting at that tag is not
            // inserted again.
            if (existingButton != null && existingButton == view)
                return;

            view.Tag = index;

            _tabAccessoryButtons.InsertView(view, (nuint)index, NSStackViewGravity.Leading);
            // Later accessory buttons move right by one, so their tags are renumbered to match.
            for (int i = index + 1; i < _tabAccessoryButtons.Views.Count(); i++)
            {
                (_tabAccessoryButtons.Views[i] as DriveTabButton).Tag = i;
            }
        }

        public void RemoveAccessoryButton([NotNull] DriveTabButton view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view), $"[NullGuard] {nameof(view)} is null.");
            }

            // The button's own Tag is taken as its position. It is removed only if the view found
            // at that tag is this very button; otherwise nothing happens.
            nint index = view.Tag;
            var existingButton = _tabAccessoryButtons.ViewWithTag(index);
            if (existingButton != null && existingButton == view)
            {
                _tabAccessoryButtons.RemoveView(existingButton);
                for (var i = (int)index; i < _tabAccessoryButtons.Views.Count(); i++)
                {
                    (_tabAccessoryButtons.Views[i] as DriveTabButton).Tag = i;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tabChangedSubject?.Dispose();

                _tabAccessoryButtons?.Dispose();
                // Click handlers are detached from each switching button before its stack is
                // disposed, so the buttons stop pointing back at this view.
                _tabSwitchingButtons?.Views?.ToList().ForEach(x =>
                {
                    (x as DriveTabButton).Activated -= OnTabSelected;
                });
                _tabSwitchingButtons?.Dispose();

                _tabBarView?.RemoveAllSubviews();
                _tabBarView?.Dispose();

                _tabView?.RemoveAllSubviews();
                _tabView?.Dispose();
            }

            // The fields are cleared whether or not disposing is true.
            _tabChangedSubject = null;
            _tabAccessoryButtons = null;
            _tabSwitchingButtons = null;
            _tabBarView = null;
            _tabView = null;

            base.Dispose(disposing);
        }
    }
}
