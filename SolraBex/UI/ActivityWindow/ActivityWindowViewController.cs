/*
 * Hosts the activity window's content: a spinner, a no-activity panel and the activity view, all
 * in the same area, with at most one shown at a time. The IsLoading and IsBackingUp values of the
 * view model are combined, moved to the main thread, and passed to UpdateView, which picks the
 * visible child. The subscription lives in a CompositeDisposable that Dispose releases together
 * with the child views.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public class ActivityWindowViewController : NSViewController
    {
        private readonly ActivityViewModel _activityViewModel;

        /// <summary>
        /// Holds the view-model subscription; disposing it stops all further UpdateView calls.
        /// </summary>
        private CompositeDisposable _scope;
        private NoActivityView _noActivityView;
        private NSProgressIndicator _loadingIndicator;
        private NSView _activityView;

        public ActivityWindowViewController(ActivityViewModel activityViewModel)
        {
            if (activityViewModel == null)
            {
                throw new ArgumentNullException(nameof(activityViewModel), "[NullGuard] activityViewModel is null.");
            }

            this._activityViewModel = activityViewModel;

            // Views are built before events are wired because UpdateView uses the view fields as
            // soon as a value arrives.
            Initialize();
        }

        private void Initialize()
        {
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false
            };

            View.SetBackgroundColor(NSColor.White);

            CreateAndAddViews();
            WireEvents();
        }

        private void CreateAndAddViews()
        {
            // The no-activity panel starts hidden and the spinner starts visible and spinning, so
            // loading shows until the first combined value comes in.
            _noActivityView = new NoActivityView()
            {
                Hidden = true
            };

            _loadingIndicator = new NSProgressIndicator
            {
                Identifier = nameof(_loadingIndicator),
                Indeterminate = true,
                IsDisplayedWhenStopped = false,
                Style = NSProgressIndicatorStyle.Spinning,
                Hidden = false,
                TranslatesAutoresizingMaskIntoConstraints = false
            };
            _loadingIndicator.StartAnimation(this);

            // Only the child controller's view is kept in a field; the controller object itself is
            // not stored.
            var activityViewController = new ActivityViewController(_activityViewModel);
            _activityView = activityViewController.View;

            // Views added later are drawn on top, but the three overlap, so the Hidden flags set
            // in UpdateView decide what is seen.
            View.AddSubview(_loadingIndicator);
            View.AddSubview(_noActivityView);
            View.AddSubview(_activityView);

            // The spinner is only centred and keeps its own size, while the no-activity panel and
            // the activity view are pinned to all four edges.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingIndicator, NSLayoutAttribute.CenterY, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.CenterY, 1, 0),

                NSLayoutConstraint.Create(_noActivityView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_noActivityView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_noActivityView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_noActivityView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Bottom, 1, 0),

                NSLayoutConstraint.Create(_activityView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Leading, 1, 0),
                NSLayoutConstraint.Create(_activityView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Trailing, 1, 0),
                NSLayoutConstraint.Create(_activityView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Top, 1, 0),
                NSLayoutConstraint.Create(_activityView, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, View,
                    NSLayoutAttribute.Bottom, 1, 0),
            });
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // CombineLatest emits nothing until both properties have produced a value, then emits
            // on each change of either. The array order fixes values[0] as IsLoading and values[1]
            // as IsBackingUp.
            Observable
                .CombineLatest(new[]
                {
                    _activityViewModel.ObservableForPropertyValue(x => x.IsLoading),
                    _activityViewModel.ObservableForPropertyValue(x => x.IsBackingUp)
                })
                .Select(values => (isLoading: values[0], isBackingUp: values[1]))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => UpdateView(x.isLoading, x.isBackingUp))
                .WithScope(_scope);
        }

        /// <summary>
        /// Loading takes priority: (true, true) shows the spinner, (false, true) shows the activity
        /// view, and (false, false) shows the no-activity panel.
        /// </summary>
        private void UpdateView(bool isLoading, bool isBackingUp)
        {
            if (isLoading)
            {
                _activityView.Hidden = true;
                _noActivityView.Hidden = true;
                _loadingIndicator.Hidden = false;
                _loadingIndicator.StartAnimation(this);
            }
            else if (isBackingUp)
            {
                _activityView.Hidden = false;
                _noActivityView.Hidden = true;
                _loadingIndicator.Hidden = true;
                _loadingIndicator.StopAnimation(this);
            }
            else
            {
                _activityView.Hidden = true;
                _noActivityView.Hidden = false;
                _loadingIndicator.Hidden = true;
                _loadingIndicator.StopAnimation(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Child views and the subscription are disposed only when called with disposing true;
            // the fields are nulled in both cases.
            if (disposing)
            {
                _loadingIndicator?.Dispose();
                _noActivityView?.Dispose();
                _activityView?.Dispose();
                _scope?.Dispose();
            }
            
            _loadingIndicator = null;
            _noActivityView = null;
            _activityView = null;
            _scope = null;

            base.Dispose(disposing);
        }
    }
}
