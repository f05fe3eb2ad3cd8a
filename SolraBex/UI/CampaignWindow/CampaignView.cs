/*
 * Hosts a campaign web page in a WebKit view and lets the page's script drive the campaign view
 * model. LoadRequest does its wiring before any navigation: a navigation policy, a script bridge
 * whose calls set the view model's State, and a spinner shown until content commits. It then
 * copies the user's cookies into the shared store on a background task and loads the campaign URL
 * on the main thread. A timeout race posts CampaignViewTimeoutNotification when the page has not
 * finished loading, and the window service runs its close handling on that notification.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using WebKit;
using Amazon.CloudDrive.Diagnostics;
using System.Threading.Tasks;
using System.Threading;
using Amazon.CloudDrive.Services;
using Splat;
using JetBrains.Annotations;
using Amazon.Auth.Map.Tokens;
using Amazon.Auth.Map.Services.Panda;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Diagnostics.Metrics;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class CampaignView : WebView
    {
		/// <summary>
		/// Posted with this view as the object, and the window service observes it filtered by its
		/// content view, so each window hears only its own timeout.
		/// </summary>
		public static readonly NSString CampaignViewTimeoutNotification = new NSString("CampaignViewTimeout");

	    private CampaignViewModel _viewModel;

	    public CampaignView([NotNull] CampaignViewModel viewModel)
	    {
		    if (viewModel == null)
		    {
			    throw new ArgumentNullException(nameof(viewModel));
		    }

		    _viewModel = viewModel;
	    }

		/// <summary>
		/// Navigations inside the page load in place, while any request for a new window is handed
		/// to the system's default URL handler instead of opening another web view.
		/// </summary>
		private class CampaignWebDelegate : WebPolicyDelegate
		{

			public override void DecidePolicyForNavigation([NotNull]WebView webView, [NotNull]NSDictionary actionInformation, [NotNull]NSUrlRequest request, [NotNull]WebFrame frame, [NotNull]NSObject decisionToken)
			{
				if (webView == null)
				{
					throw new ArgumentNullException(nameof(webView));
				}

				if (actionInformation == null)
				{
					throw new ArgumentNullException(nameof(actionInformation));
				}

				if (request == null)
				{
					throw new ArgumentNullException(nameof(request));
				}

				if (frame == null)
				{
					throw new ArgumentNullException(nameof(frame));
				}

				if (decisionToken == null)
				{
					throw new ArgumentNullException(nameof(decisionToken));
				}

				WebView.DecideUse(decisionToken);
			}

			public override void DecidePolicyForNewWindow([NotNull]WebView webView, [NotNull]NSDictionary actionInformation, [NotNull]NSUrlRequest request, [NotNull]string newFrameName, [NotNull]NSObject decisionToken)
			{
				if (webView == null)
				{
					throw new ArgumentNullException(nameof(webView));
				}

				if (actionInformation == null)
				{
					throw new ArgumentNullException(nameof(actionInformation));
				}

				if (request == null)
				{
					throw new ArgumentNullException(nameof(request));
				}

				if (newFrameName == null)
				{
					throw new ArgumentNullException(nameof(newFrameName));
				}

				if (decisionToken == null)
				{
					throw new ArgumentNullException(nameof(decisionToken));
				}

				NSWorkspace.SharedWorkspace.OpenUrl(request.Url);
			}
		}

		/// <summary>
		/// Placed on the page's window script object as PhotosClient, so the page can call
		/// campaignReady(), close() or complete(), and each call sets a CampaignState that the view
		/// model reacts to.
		/// </summary>
		private class CampaignCallbackObject : NSObject
		{
			private readonly CampaignViewModel _viewModel;

			private const string campaignReadyCall = "campaignReady";
			private const string closeCall = "close";
			private const string completeCall = "complete";

			public CampaignCallbackObject(CampaignViewModel viewModel)
			{
				_viewModel = viewModel;
			}

			[Export(campaignReadyCall)]
			public void campaignReady()
			{
				_viewModel.State = CampaignState.Launched;
			}

			[Export(closeCall)]
			public void close()
			{
				_viewModel.State = CampaignState.Closed;
			}

			[Export(completeCall)]
			public void complete()
			{
				_viewModel.State = CampaignState.Complete;
			}

			[Export("isSelectorExcludedFromWebScript:")]
			public static bool IsSelectorExcludedFromWebScript(ObjCRuntime.Selector selector)
			{
				// WebScripting asks this for each selector, and returning false exposes it, so
				// only these three names are callable from script and every other method stays
				// hidden.
				if (selector.Name == closeCall || selector.Name == completeCall || selector.Name == campaignReadyCall)
				{
					return false;
				}
				return true;
			}

			[Export("webScriptNameForSelector:")]
			public static string WebScriptNameForSelector(ObjCRuntime.Selector selector)
			{
				if (selector.Name == closeCall || selector.Name == completeCall || selector.Name == campaignReadyCall)
				{
					return selector.Name;
				}
				return null;
			}
		}

	    public void LoadRequest()
	    {
		    var appSettings = Locator.Current.GetService<IAppSettings>();

		    this.SetMaintainsBackForwardList(false);

		    this.PolicyDelegate = new CampaignWebDelegate();

			var callbackObject = new CampaignCallbackObject(_viewModel);
			// Rebinds the bridge each time a new script context is created, as on a page load,
			// since a fresh context would otherwise have no PhotosClient.
			this.DidCreateJavaScriptContext += (sender, e) =>
				  this.WindowScriptObject.SetValueForKey(callbackObject, new NSString("PhotosClient"));

		    // Position centers the 32-point spinner in an 850 by 595 area, the frame size the
		    // window service sets: (850 − 32) / 2 = 409 and (595 − 32) / 2 ≈ 281.
		    var spinner = new NSProgressIndicator(new CGRect(409, 281, 32, 32))
		    {
			    Indeterminate = true,
			    Style = NSProgressIndicatorStyle.Spinning,
			    IsDisplayedWhenStopped = false
		    };

		    AddSubview(spinner);
		    spinner.StartAnimation(this);

		    this.CommitedLoad += (sender, e) => spinner.StopAnimation(this);


		    // Resolved by whichever of failure or finish comes first, and TrySetResult turns the
		    // later signal into a no-op; only finish sets finishedLoad, so a failed load still
		    // counts as a timeout below.
		    var viewFrameLoadComplete = new TaskCompletionSource<bool>();

		    this.FailedLoadWithError += (sender, e) => viewFrameLoadComplete.TrySetResult(true);

		    bool finishedLoad = false;
		    this.FinishedLoad += (sender, e) =>
		    {
			    finishedLoad = true;
			    viewFrameLoadComplete.TrySetResult(true);
		    };

			var cancellationTokenSource = new CancellationTokenSource();

			var loadFrameTask = new Task(async () =>
			{
				try
				{
					// Cookies go into the shared store so the campaign request below carries the
					// user's session; an error from the cookie call, including a failed service
					// status, is swallowed here.
					var cookies = await _viewModel.GetUserCookieAsync().ConfigureAwait(false);
					foreach (WebsiteCookie cookie in cookies)
					{
						var httpCookie = new NSHttpCookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain);
						NSHttpCookieStorage.SharedStorage.SetCookie(httpCookie);
					}
				}
				catch (Exception)
				{ }
				finally
				{
					// Ensure we always try to fire the URL. Even when we get an error above. Because prior to adding this call when the service errors out the URL request for campains
					// is never sent out and page just stays blank.
					InvokeOnMainThread(() =>
						MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(_viewModel.CampaignUri.AbsoluteUri)))
					);
				}
			}, cancellationTokenSource.Token);

			// Start the timer task once we load the above url for campaign's window otherwise we wont be able to receive the error from above task.
			loadFrameTask.StartWithTimeout(viewFrameLoadComplete, TimeSpan.FromSeconds(appSettings.CampaignWindowTimeoutInSeconds)).ContinueWith(t =>
			{
				// The token is cancelled only when the load task has not completed once the wait
				// ends.
				if (!loadFrameTask.IsCompleted)
				{
					cancellationTokenSource.Cancel();
				}

				if (!finishedLoad)
				{
					InvokeOnMainThread(() =>
					{
						NSNotificationCenter.DefaultCenter.PostNotificationName(CampaignViewTimeoutNotification, //notification name
																				this); // object
					});
				}
			});
		}
    }
}
