/*
 * Lays out the startup window's content in code: the app logo, a greeting, a loading message and a
 * thin progress bar, all placed with Auto Layout constraints. The constructor builds the root
 * view, adds the subviews and then subscribes to the view model, so every control exists before
 * any update arrives. Progress values drive the bar, and the first non-empty customer name reveals
 * the greeting; both updates run on the main thread. Dispose releases the controls and ends both
 * subscriptions.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Helpers;
using AppKit;

namespace Amazon.CloudDrive.UI.StartupWindow
{
    public class StartupWindowViewController : NSViewController
    {
        /// <summary>
        /// Static, so the logo is loaded once and shared by every instance; Dispose leaves it
        /// alone.
        /// </summary>
        private static readonly NSImage _appImageIcon = NSImage.ImageNamed("photos_drive_logos");

        private readonly StartupWindowViewModel _startupWindowViewModel;

        /// <summary>
        /// Holds both view model subscriptions; disposing it stops updates to the controls.
        /// </summary>
        private CompositeDisposable _scope;

        private NSImageView _appImageView;
        private NSTextField _greetingMessageTextField;
        private NSTextField _loadingAppTextField;
        private SquareProgressIndicator _startupProgressView;

        public StartupWindowViewController(StartupWindowViewModel startupWindowViewModel)
        {
            if (startupWindowViewModel == null)
            {
                throw new ArgumentNullException("startupWindowViewModel", "[NullGuard] startupWindowViewModel is null.");
            }

            _startupWindowViewModel = startupWindowViewModel;

            Initialize();
        }

        private void Initialize()
        {
            // Turning off autoresizing-mask translation lets the constraints and the window decide
            // the size, and WantsLayer gives the view a backing layer.
            View = new NSView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(StartupWindowViewController),
                WantsLayer = true
            };
            View.SetBackgroundColor(UIExtensions.WindowChromeColor);

            AddSubViews();
            // Must follow AddSubViews because the subscription callbacks write to the controls
            // that AddSubViews creates.
            WireEvents();
        }

        private void AddSubViews()
        {
            _appImageView = new NSImageView
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Image = _appImageIcon,
                ImageScaling = NSImageScale.AxesIndependently,
                Identifier = "_appImageView"
            };

            // Stays hidden with empty text until a non-empty customer name arrives.
            _greetingMessageTextField = new NSTextField
            {
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = string.Empty,
                Editable = false,
                Bordered = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                TextColor = NSColor.White,
                Hidden = true,
                Font = NSFont.SystemFontOfSize(28, NSFontWeight.Light),
                Identifier = "_greetingMessageTextField"
            };
            // Long greetings end with an ellipsis instead of running past the 5-point side
            // margins.
            _greetingMessageTextField.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;

            // The range of 0 to 1 means progress arrives as a fraction; for example, 0.25 fills a
            // quarter of the bar.
            _startupProgressView = new SquareProgressIndicator
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Style = NSProgressIndicatorStyle.Bar,
                Indeterminate = false,
                Bezeled = false,
                Identifier = nameof(_startupProgressView),
                BackgroundColor = NSColor.Clear,
                MinValue = 0,
                MaxValue = 1
            };

            _loadingAppTextField = new NSTextField
            {
                BackgroundColor = NSColor.Clear,
                TranslatesAutoresizingMaskIntoConstraints = false,
                StringValue = Strings.clouddrive_desktop_startupwindow_loadingmessage,
                Editable = false,
                Bordered = false,
                Selectable = false,
                Alignment = NSTextAlignment.Center,
                TextColor = NSColor.White,
                Font = NSFont.SystemFontOfSize(13, NSFontWeight.Light),
                Identifier = nameof(_loadingAppTextField)
            };

            View.AddSubview(_appImageView);
            View.AddSubview(_greetingMessageTextField);
            View.AddSubview(_startupProgressView);
            View.AddSubview(_loadingAppTextField);

            // The controls stack from top to bottom. The logo starts 92 points down and is 71
            // tall, so it ends at 163. The greeting starts 34 below the logo at 197, the loading
            // text 105 below it at 268, and the 4-point bar 5 below the loading text. The bar is
            // inset 180 points on each side, so in the 582.1-point window it is 222.1 points wide.
            View.AddConstraints(new[]
            {
                NSLayoutConstraint.Create(_appImageView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 71),
                NSLayoutConstraint.Create(_appImageView, NSLayoutAttribute.Width, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 131),
                NSLayoutConstraint.Create(_appImageView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, View, NSLayoutAttribute.Top, 1, 92),
                NSLayoutConstraint.Create(_appImageView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1, 0),

                NSLayoutConstraint.Create(_greetingMessageTextField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _appImageView, NSLayoutAttribute.Bottom, 1, 34),
                NSLayoutConstraint.Create(_greetingMessageTextField, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 5),
                NSLayoutConstraint.Create(_greetingMessageTextField, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, -5),
                NSLayoutConstraint.Create(_greetingMessageTextField, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, _appImageView, NSLayoutAttribute.CenterX, 1, 0),

                NSLayoutConstraint.Create(_loadingAppTextField, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _appImageView, NSLayoutAttribute.Bottom, 1, 105),
                NSLayoutConstraint.Create(_loadingAppTextField, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1, 0),

                NSLayoutConstraint.Create(_startupProgressView, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _loadingAppTextField, NSLayoutAttribute.Bottom, 1, 5 ),
                NSLayoutConstraint.Create(_startupProgressView, NSLayoutAttribute.Height, NSLayoutRelation.Equal, null, NSLayoutAttribute.NoAttribute, 1, 4),
                NSLayoutConstraint.Create(_startupProgressView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, View, NSLayoutAttribute.Leading, 1, 180),
                NSLayoutConstraint.Create(_startupProgressView, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, View, NSLayoutAttribute.Trailing, 1, -180),
                NSLayoutConstraint.Create(_startupProgressView, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, View, NSLayoutAttribute.CenterX, 1, 0)
            });
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // The view model sets Progress on the task pool, so updates move to the main thread
            // before touching the AppKit control.
            _startupWindowViewModel
                .ObservableForPropertyValue(x => x.Progress)
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe((progress) =>
                {
                    _startupProgressView.DoubleValue = progress;
                })
                .WithScope(_scope);

            // Null or empty names are dropped, so the greeting stays hidden until a real name
            // comes in.
            _startupWindowViewModel
                .ObservableForPropertyValue(x => x.CustomerName)
                .Where((name) => !string.IsNullOrEmpty(name))
                .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                .Subscribe((customerName) =>
                {
                    // The greeting is revealed only here, so it appears the first time a name
                    // arrives and then stays shown.
                    _greetingMessageTextField.Hidden = false;
                    _greetingMessageTextField.StringValue = string.Format(Strings.clouddrive_desktop_startupwindow_greeting, customerName);
                })
                .WithScope(_scope);
        }

        protected override void Dispose(bool disposing)
        {
            // Controls and subscriptions are released only on an explicit dispose; the fields are
            // cleared in both cases.
            if (disposing)
            {
                _appImageView?.Dispose();
                _greetingMessageTextField?.Dispose();
                _startupProgressView?.Dispose();
                // Ending the subscriptions stops further callbacks from reaching the disposed
                // controls.
                _scope?.Dispose();
            }

            _appImageView = null;
            _greetingMessageTextField = null;
            _startupProgressView = null;
            _scope = null;

            base.Dispose(disposing);
        }
    }
}
