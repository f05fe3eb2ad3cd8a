/*
 * Builds a PhotoDisplayWebView and the WKWebView inside it, and reloads the web view each time the
 * view model signals a new selected photo. On each refresh the web view's layer is hidden and the
 * spinner shown. The code then waits for the view model's cookie task and loads the photo URL.
 * When navigation finishes, injected script styles the page. If the script succeeds, the spinner
 * stops and the layer becomes visible again.
 */
using System;
using System.Reactive.Linq;
using Amazon.CloudDrive.UI.Webviews;
using AppKit;
using Foundation;
using ReactiveUI;
using Serilog;
using WebKit;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView.ThisDay
{
	public class PhotoDisplayWebViewController : NSViewController
	{
		private readonly ThisDayPhotoViewModel _thisDayPhotoViewModel;
		private IDisposable _disposable;

		public PhotoDisplayWebViewController(ThisDayPhotoViewModel thisDayPhotoViewModel)
		{
			if (thisDayPhotoViewModel == null)
				throw new ArgumentNullException("thisDayPhotoViewModel", "[NullGuard] thisDayPhotoViewModel is null.");
			_thisDayPhotoViewModel = thisDayPhotoViewModel;

			// The base view is assigned first so the typed View property can hold the same
			// instance. InitWebview relies on View being non-null.
			base.View = new PhotoDisplayWebView();
			View = base.View as PhotoDisplayWebView;
			InitWebview();
		}

		public new PhotoDisplayWebView View { get; private set; }

		private void InitWebview()
		{
			var webViewDelegate = new NavigationDelegate();
			webViewDelegate.FinishNavigation += FinishedNavigation;

			WKWebView webView = new WKWebView(CoreGraphics.CGRect.Empty, new WKWebViewConfiguration())
			{
				TranslatesAutoresizingMaskIntoConstraints = false,
				WantsLayer = true,
				CanDrawSubviewsIntoLayer = true,
				NavigationDelegate = webViewDelegate
			};

			View.AddViews(webView);
			WireEvents(webView);
		}

		private void WireEvents(WKWebView webView)
		{
			// The subscription is stored in _disposable and released in Dispose. It is observed on
			// the main scheduler because the handler changes layers and views.
			_disposable = _thisDayPhotoViewModel.OnSelectedImageRefreshed
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(async x =>
				{
					// Only runs when the layer is visible, so a refresh that arrives while a load
					// is already hidden skips this step.
					if(webView?.Layer?.Opacity > 0 && View != null)
					{
						webView.Layer.Opacity = 0;
						View.ToggleSpinner(true);
					}

					// The request revalidates cached data and times out after 30 seconds.
					NSUrlRequest request = new NSUrlRequest(new NSUrl(_thisDayPhotoViewModel.SelectedPhotoUrl), NSUrlRequestCachePolicy.ReloadRevalidatingCacheData, 30);
					// ConfigureAwait(true) resumes on the main thread, where WKWebView calls must
					// be made.
					await _thisDayPhotoViewModel.CookieIsReady.ConfigureAwait(true);
					webView.LoadRequest(request);
				});
		}

		private void FinishedNavigation(WKWebView webView, WKNavigation navigation)
		{
			// The script paints the page black and pins the first img to all four edges. A page
			// with no img gets only the black background.
			NSString jScript = (NSString)@"
                (function() {
                    document.body.style.backgroundColor='black';
                    var img = document.getElementsByTagName('img')[0];
                    if (!img) return;
                    img.style.position = 'absolute';
                    img.style.top = '0';
                    img.style.bottom = '0';
                    img.style.left = '0';
                    img.style.right = '0';
                })();";

			WKJavascriptEvaluationResult evalResult = delegate (NSObject result, NSError err)
			{
				// On error the spinner keeps running and the web view stays transparent. Only a
				// log entry and a health metric record the failure.
				if (err != null)
				{
					App.Logger.Error("EvaluateJavaScriptError: " + err.LocalizedDescription);
					App.AddHealthMetric(HealthMetrics.ThisDayView.EvaluateJavaScriptError, 1, null, Serilog.Events.LogEventLevel.Information);
					return;
				}
				View?.ToggleSpinner(false);
				webView.Layer.Opacity = 1f;
			};
			webView.EvaluateJavaScript(jScript, evalResult);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				View?.Dispose();
				_disposable?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
