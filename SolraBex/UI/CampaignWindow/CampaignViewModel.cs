/*
 * Holds the state of one campaign window and reacts to it. The page's script sets State through
 * the view's bridge: a change to Closed asks the window service to close, and a change to Complete
 * refreshes account info in the background. It also fetches the user's web cookies for the view to
 * install and forwards URLs to the browser launcher.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Diagnostics;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Tokens;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Services.Panda;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class CampaignViewModel : ReactiveLiteObject
    {
		private readonly ICampaignWindowService _windowService;
		private readonly ITokenProvider _tokenProvider;
		private readonly IPandaService _pandaService;
		private readonly IAccountService _accountService;
		private readonly IBrowserLauncher _browserLauncher;

		private CampaignState _campaignState;
		public CampaignState State
		{
			get { return _campaignState; }
			set
			{
				// Raises only when the value differs, so setting the same state again triggers
				// nothing downstream.
				this.RaiseAndSetIfChanged(ref _campaignState, value);
			}
		}

		private Uri _campaignUri;
		[ExcludeFromCodeCoverage]
		public Uri CampaignUri 
		{
			get { return _campaignUri; }
			set
			{
				this.RaiseAndSetIfChanged(ref _campaignUri, value);
			}
		}

		public CampaignViewModel([NotNull]IAccountService accountService, [NotNull] ICampaignWindowService windowService, [NotNull]ITokenProvider tokenProvider, [NotNull]IPandaService pandaService, [NotNull]IBrowserLauncher browserLauncher)
		{
			if (accountService == null)
			{
				throw new ArgumentNullException(nameof(accountService));
			}

			if (windowService == null)
			{
				throw new ArgumentNullException(nameof(windowService));
			}

			if (tokenProvider == null)
			{
				throw new ArgumentNullException(nameof(tokenProvider));
			}

			if (pandaService == null)
			{
				throw new ArgumentNullException(nameof(pandaService));
			}

			if (browserLauncher == null)
			{
				throw new ArgumentNullException(nameof(browserLauncher));
			}

			_accountService = accountService;
			_windowService = windowService;
			_tokenProvider = tokenProvider;
			_pandaService = pandaService;
			_browserLauncher = browserLauncher;

			WireUpObservables();
		}

        private void WireUpObservables()
		{
			// ObservableForProperty skips the current value by default, so only later changes
			// reach OnCampaignStateChanged, where None and Launched are ignored.
			this.ObservableForProperty(x => x.State).Subscribe(x =>
			{
				OnCampaignStateChanged();
			});
		}

		private void OnCampaignStateChanged()
		{
			if (State == CampaignState.Closed)
			{
				_windowService.Close();
			}
			else if (State == CampaignState.Complete)
			{
				_accountService.UpdateAccountInfo().InBackground();
			}
		}

		public async Task<List<WebsiteCookie>> GetUserCookieAsync()
		{
			// Exchanges the refresh token for site cookies; a successful response with a null
			// cookie list throws InvalidOperationException, and any other status throws
			// UserCookieServiceCallFailedException carrying the response text.
			PandaWebsiteCookiesResponse cookiesResponse = await _pandaService.GetAuthCookiesAsync(_tokenProvider.GetRefreshToken()).ConfigureAwait(false);

			if (cookiesResponse.IsSuccessStatusCode)
			{
				return cookiesResponse.response.tokens.cookies ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.Collections.Generic.List`1<Amazon.Auth.Map.Services.Panda.WebsiteCookie>> Amazon.CloudDrive.UI.CampaignWindow.CampaignViewModel::GetUserCookieAsync()' is null.");
			}

			throw new UserCookieServiceCallFailedException(cookiesResponse.ToString());
		}

		/// <summary>
		/// Rejects null, then hands the URL unchanged to the browser launcher.
		/// </summary>
		public void LaunchUrl(string url)
		{
			if (url == null)
			{
				throw new ArgumentNullException(nameof(url));
			}
			_browserLauncher.LaunchUrl(url);
		}
	}
}
