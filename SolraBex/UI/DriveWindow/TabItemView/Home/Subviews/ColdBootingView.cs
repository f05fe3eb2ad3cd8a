/*
 * Shows a start-up placeholder for the home tab: a loading label, a determinate progress bar and a
 * spinner that stays idle at first. The controller subscribes to the cold-boot status's
 * ProgressValue, moves each value onto the ReactiveUI main-thread scheduler and passes it to the
 * view's UpdateProgress. Once a value reaches 1.0, the view removes the bar and starts the spinner
 * for the rest of the wait. On disposal, the controller ends its subscription before disposing the
 * view.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Helpers;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.Home.Subviews
{
    /// <summary>
    /// The placeholder section to replace the home page contents on start-up to avoid the flickr experience 
    /// </summary>
    public class ColdBootingView : NSView
    {
        #region Fields

        private NSTextField _loadingContentText;
        /// <summary>
        /// Set to null at the switch to the spinner; every later use checks for null and treats it
        /// as "bar already gone".
        /// </summary>
        private SquareProgressIndicator _coldBootProgressView;
        /// <summary>
        /// Created here but only animated after the switch; until then it sits idle below the
        /// centre.
        /// </summary>
        private ColoredProgressIndicator _indeterminateLoadingIndicator;

        #endregion

        public ColdBootingView()
        {
            AddViews();
            // One screen-view metric is logged for each placeholder that is constructed.
            App.AddBusinessMetric(Amazon.CloudDrive.Diagnostics.BusinessMetrics.ScreenView, 1, "ColdBoot", "Home", null, LogEventLevel.Information);
        }

        private void AddViews()
        {
            // Lets the host place this view with Auto Layout constraints instead of an
            // autoresizing mask.
            TranslatesAutoresizingMaskIntoConstraints = false;
            WantsLayer = true;
            this.SetBackgroundColor(Amazon.CloudDrive.Helpers.UIExtensions.WindowChromeColor);

            _loadingContentText = new NSTextField
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Editable = false,
                Bordered = false,
                Selectable = false,
                DrawsBackground = false,
                BackgroundColor = NSColor.Clear,
                Alignment = NSTextAlignment.Center,
                TextColor = Amazon.CloudDrive.Helpers.UIExtensions.SecondaryButtonTextColor,
                StringValue = Strings.clouddrive_desktop_hometab_loadingcontent,
                Font = NSFont.SystemFontOfSize(24),
                Identifier = nameof(_loadingContentText)
            };

            // The 0 to 1 range matches the 1.0 threshold in UpdateProgress, so a reported 0.5
            // fills half of the bar.
            _coldBootProgressView = new SquareProgressIndicator()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Style = NSProgressIndicatorStyle.Bar,
                Indeterminate = false,
                Bezeled = false,
                Identifier = nameof(_coldBootProgressView),
                BackgroundColor = Amazon.CloudDrive.Helpers.UIExtensions.WindowChromeDarkColor,
                MinValue = 0,
                MaxValue = 1,
                DoubleValue = 0
            };

            _indeterminateLoadingIndicator = new ColoredProgressIndicator();
            _indeterminateLoadingIndicator.SetColor(Amazon.CloudDrive.Helpers.UIExtensions.WhiteButtonColor);

            AddSubview(_loadingContentText);
            AddSubview(_coldBootProgressView);
            AddSubview(_indeterminateLoadingIndicator);

            // The label sits 10 points above the vertical centre. The 2 by 288 bar starts 5 points
            // below it, and the 50 by 50 spinner 10 points below, so the bar and spinner overlap
            // until the bar is removed.
            AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_loadingContentText, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_loadingContentText, NSLayoutAttribute.Bottom, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, -10),

                NSLayoutConstraint.Create(_coldBootProgressView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_coldBootProgressView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 5),
                NSLayoutConstraint.Create(_coldBootProgressView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 2),
                NSLayoutConstraint.Create(_coldBootProgressView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 288),

                NSLayoutConstraint.Create(_indeterminateLoadingIndicator, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterX, 1, 0),
                NSLayoutConstraint.Create(_indeterminateLoadingIndicator, NSLayoutAttribute.Top, NSLayoutRelation.Equal, this, NSLayoutAttribute.CenterY, 1, 10),
                NSLayoutConstraint.Create(_indeterminateLoadingIndicator, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 50),
                NSLayoutConstraint.Create(_indeterminateLoadingIndicator, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 50),
            });
        }

        /// <summary>
        /// Safe to call more than once: the bar fields are null-checked, and restarting the
        /// animation has no further effect.
        /// </summary>
        private void SwitchToIndeterminateLoading()
        {
            // We have hit 100 (or reported 1), let's use indeterminate loading behavior
            _coldBootProgressView?.RemoveFromSuperview();
            // Removing the bar from its superview also drops the constraints that tie it to this
            // view, before it is disposed.
            _coldBootProgressView?.Dispose();
            _coldBootProgressView = null;

            // Start is called with this view as the sender.
            _indeterminateLoadingIndicator.StartAnimation(this);
        }

        /// <summary>
        /// Example: 0.4 sets the bar to 0.4; 1.0 sets it to full and then switches to the spinner;
        /// a later 0.7 leaves the spinner running, since the bar is gone.
        /// </summary>
        public void UpdateProgress(double progress)
        {
            if (_coldBootProgressView != null)
            {
                // Progress values arriving after the switch are ignored because the bar is gone.
                _coldBootProgressView.DoubleValue = progress;
            }

            // Values above 1.0 also trigger the switch, and every such value calls it again.
            if (progress >= 1.0)
            {
                SwitchToIndeterminateLoading();
            }

            // Marks the view for redraw after each update, including ones that only reach the
            // spinner.
            NeedsDisplay = true;
        }

        /// <summary>
        /// The fields are cleared on both the explicit and the finalizer path, but the subviews are
        /// disposed only on the explicit one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The spinner is stopped before disposal, only on the explicit dispose path.
                _indeterminateLoadingIndicator?.StopAnimation(this);
                _loadingContentText?.Dispose();
                _coldBootProgressView?.Dispose();
                _indeterminateLoadingIndicator?.Dispose();
            }

            _loadingContentText = null;
            _coldBootProgressView = null;
            _indeterminateLoadingIndicator = null;

            base.Dispose(disposing);
        }
    }

    public class ColdBootingViewController : NSViewController
    {
        /// <summary>
        /// Held for the controller's lifetime, so progress values keep arriving until Dispose.
        /// </summary>
        private readonly IDisposable _progressUpdateSubscription;

        public ColdBootingViewController(IColdBootStatus coldBootStatus)
        {
            if (coldBootStatus == null)
            {
                throw new ArgumentNullException(nameof(coldBootStatus));
            }

            // The base View property is set first so the controller owns a ColdBootingView, which
            // the typed property then exposes.
            base.View = new ColdBootingView();
            // This typed property hides the base View, so View.UpdateProgress is available without
            // a cast.
            View = base.View as ColdBootingView;

            // Each ProgressValue is delivered on the main thread before it reaches UpdateProgress,
            // which changes AppKit views and must not run on a background thread.
            _progressUpdateSubscription = coldBootStatus
                .ObservableForPropertyValue(x => x.ProgressValue)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe(View.UpdateProgress);
        }

        public new ColdBootingView View { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscription is ended before the view is disposed, so no late progress value
                // reaches a disposed view.
                _progressUpdateSubscription?.Dispose();
                View?.Dispose();
            }
            
            // Cleared even when called from the finalizer, so the controller holds no reference to
            // the view afterward.
            View = null;
            base.Dispose(disposing);
        }
    }
}
