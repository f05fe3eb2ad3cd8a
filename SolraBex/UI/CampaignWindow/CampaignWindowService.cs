/*
 * Opens and tracks a single campaign window and tells callers when it is done. ShowAsync hands
 * back a shared completion task and queues InternalShow on the main thread. InternalShow builds
 * the view model, controller, view and window only when none exist, starts the page load, and
 * registers observers for the window closing and the view's load timeout. Both observers route to
 * OnWindowCloseHandler, which removes them and completes the task with true, the only result any
 * path here sets.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.CampaignWindow;
using JetBrains.Annotations;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Metrics;
using Splat;
using System.IO;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class CampaignWindowService : WindowServiceBase<CampaignViewModel>, ICampaignWindowService
    {
		private TaskCompletionSource<bool> _campaignCompletion;
		private readonly LateBound<CampaignViewModel> _campaignViewModel;

		public CampaignWindowService([NotNull]IEventService eventService, [NotNull]IDialogService dialogService, [NotNull]LateBound<CampaignViewModel> campaignViewModel)
			:base(dialogService, eventService)
		{
			if (eventService == null)
			{
				throw new ArgumentNullException(nameof(eventService));
			}
			if (dialogService == null)
			{
				throw new ArgumentNullException(nameof(dialogService));
			}
			if (campaignViewModel == null)
			{
				throw new ArgumentNullException(nameof(campaignViewModel));
			}
			_campaignViewModel = campaignViewModel;
		}

		/// <summary>
		/// Tag attached to the business metric recorded on each show.
		/// </summary>
		protected override string EventTag => "Campaign";

		/// <summary>
		/// Show without a url only brings an open campaign window forward.
		/// </summary>
		protected override void InternalShow() => WindowController?.Window?.MakeKeyAndOrderFront(null);

		public Task<bool> ShowAsync(string url)
		{
			if (url == null)
			{
				throw new ArgumentNullException(nameof(url));
			}
			// A pending completion source is shared, so every caller waiting on the open window is
			// resolved when it closes; a new one is made only once the earlier one has completed.
			if (_campaignCompletion == null || _campaignCompletion.Task.IsCompleted)
			{
				_campaignCompletion = new TaskCompletionSource<bool>();
			}
			// Window work runs later on the main thread, so the returned task exists before the
			// window does, and exceptions thrown inside InternalShow never reach this caller.
			BeginInvokeOnMainThread(() => InternalShow(url));
			return _campaignCompletion.Task ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Boolean> Amazon.CloudDrive.UI.CampaignWindow.CampaignWindowService::ShowAsync(System.String)' is null.");
		}

		private void InternalShow(string url)
		{
			if (_campaignCompletion == null)
			{
				_campaignCompletion = new TaskCompletionSource<bool>();
			}

			// if we have already opened the window don't open again and return.
			try
			{
				// If any of the three is already set, creation is skipped and the existing window
				// is just brought forward below, still recording the open metrics.
				if (WindowController == null && ViewController == null && ViewModel == null)
				{
					ViewModel = _campaignViewModel.Invoke();
					ViewModel.CampaignUri = new Uri(url);
					// A fresh view model starts at None, so the first State the page sets is a
					// change that the view model observes.
					ViewModel.State = CampaignState.None;
					ViewController = new CampaignViewController(ViewModel);

					// Need to explicitly set the background color to be white as the window
					// shows black until web view loads content parts.
					WindowController = new NSWindowController
					{
						Window = new NSWindow
						{
							Title = Resources.Strings.clouddrive_desktop_title,
							ContentView = ViewController.View,
							StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable,
							BackgroundColor = Amazon.CloudDrive.Helpers.UIExtensions.WindowBackgroundColor
						}
					};

					((CampaignViewController)ViewController).View.LoadRequest();

					// An 850 by 595 frame, centered on screen; the view's spinner position is
					// computed for this size.
					WindowController.Window.SetFrame(new CoreGraphics.CGRect(0, 0, 850, 595), animate: true);
					WindowController.Window.Center();

					// Notification for window closing.
					NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);

					// Notification for campaign view timeout.
					NSNotificationCenter.DefaultCenter.AddObserver(CampaignView.CampaignViewTimeoutNotification, OnWindowCloseHandler, WindowController.Window.ContentView);
				}

				App.AddHealthMetric(HealthMetrics.WindowOpened.Campaign);
				App.AddBusinessMetric(BusinessMetrics.WindowOpened, eventTag: EventTag);

				WindowController.Window.MakeKeyAndOrderFront(null);
				WindowController.Window.OrderFrontRegardless();
				WindowController.Window.MakeKeyWindow();
			}
			catch (FileNotFoundException ex)
			{
				// Either caught failure logs and resolves the shared task with true, so callers
				// waiting on ShowAsync finish instead of waiting for a close.
				App.Logger.Error(ex, "Error occured while trying to load campaign.");
				_campaignCompletion.TrySetResult(true);
			}
            catch (UserCookieServiceCallFailedException ex)
            {
                App.Logger.Error(ex, "Error occured while trying to access user's cookie.");
                _campaignCompletion.TrySetResult(true);
            }
        }

		protected override void InternalClose()
		{
			WindowController?.Close();
		}

		protected override void OnWindowCloseHandler(NSNotification notification)
		{
			notification?.Dispose();

			if (WindowController?.Window != null)
			{
				// Observers were registered against the window and its content view, so removing
				// each by that object stops both notifications from reaching this handler again.
				NSNotificationCenter.DefaultCenter.RemoveObserver(WindowController.Window);
			}

			_campaignCompletion.TrySetResult(true);

			if (WindowController?.Window?.ContentView != null)
			{
				NSNotificationCenter.DefaultCenter.RemoveObserver(WindowController.Window.ContentView);
			}
			base.OnWindowCloseHandler(notification);
		}
	}
}
