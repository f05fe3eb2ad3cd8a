/*
 * Describes links into the cloud drive web pages as a URL path, an optional query string and a
 * destination category. The constructor and setters are private, so instances come only from the
 * static presets and the factory methods in this class. The factory methods splice ids or filters
 * supplied by the caller into fixed path and query templates. The feedback link is built at run
 * time from services taken from a dependency resolver. If building it throws, it falls back to the
 * older feedback form.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Photos.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Helpers
{
	public class CloudDriveLink
	{
		/// <summary>
		/// Holds either a site-relative path or, for some presets and for the feedback link, a
		/// complete URI with scheme and host; it defaults to empty.
		/// </summary>
		public string UrlPath { get; private set; } = string.Empty;

		/// <summary>
		/// Query text with no leading question mark in every shown preset and factory; empty when
		/// the link has none.
		/// </summary>
		public string UrlQuery { get; private set; } = string.Empty;

		/// <summary>
		/// Presets that do not set a category, such as the two system preference entries, keep
		/// Other.
		/// </summary>
		public CloudDriveLinkDestination Destination { get; private set; } = CloudDriveLinkDestination.Other;

		/// <summary>
		/// Query value put in place of the year when GetDateLink receives a null filter.
		/// </summary>
		private const string NoDateWebLinkFilter = "1000";

		public static readonly CloudDriveLink TermsOfUse = new CloudDriveLink { UrlPath = "/clouddrive/desktop/termsofuse", Destination = CloudDriveLinkDestination.HelpContent };

		/// <summary>
		/// Unlike most presets, UrlPath here is already an absolute https URI rather than a
		/// relative path.
		/// </summary>
		public static readonly CloudDriveLink TermsOfUseFlag = new CloudDriveLink { UrlPath = "https://www.photosapp.example/cd/tou/flagpage", Destination = CloudDriveLinkDestination.HelpContent };

		public static readonly CloudDriveLink PrivacyNotice = new CloudDriveLink { UrlPath = "/clouddrive/desktop/privacy", Destination = CloudDriveLinkDestination.HelpContent };

		public static readonly CloudDriveLink ThirdPartyLicenses = new CloudDriveLink { UrlPath = "/clouddrive/desktop/thirdpartylicenses", Destination = CloudDriveLinkDestination.HelpContent };

		/// <summary>
		/// Private because it only supplies the path for the fallback in GetLinkForSendFeedback.
		/// </summary>
		private static readonly CloudDriveLink SendFeedbackOldForm = new CloudDriveLink { UrlPath = "/clouddrive/desktop/feedback", Destination = CloudDriveLinkDestination.Feedback };

		/// <summary>
		/// Path of the newer feedback endpoint; GetLinkForSendFeedback puts a region-specific host
		/// before it and the generated query after it.
		/// </summary>
		public const string SendFeedbackUrlPath = "/api/feedbacks/CloudDrive/SendFeedbackFormDesktop";

		public static readonly CloudDriveLink Stories = new CloudDriveLink { UrlPath = "/photos/stories", Destination = CloudDriveLinkDestination.Photos };

		public static readonly CloudDriveLink PrimePhotos = new CloudDriveLink { UrlPath = "/photos/all", UrlQuery = "sort=sortDateUploaded", Destination = CloudDriveLinkDestination.Photos };

		public static readonly CloudDriveLink ThisDay = new CloudDriveLink { UrlPath = "/photos/thisday", Destination = CloudDriveLinkDestination.Photos };

		public static readonly CloudDriveLink PhotosUpgrade = new CloudDriveLink { UrlPath = "/photos/webview/upgrade", Destination = CloudDriveLinkDestination.Photos };

		public static readonly CloudDriveLink LaunchWithPhotosFilter = new CloudDriveLink { UrlPath = "/photos/all", UrlQuery = "type=PHOTOS", Destination = CloudDriveLinkDestination.Photos };

		public static readonly CloudDriveLink LaunchWithVideosFilter = new CloudDriveLink { UrlPath = "/photos/all", UrlQuery = "type=VIDEOS", Destination = CloudDriveLinkDestination.Photos };

		public static readonly CloudDriveLink LaunchWithPlacesFilter = new CloudDriveLink { UrlPath = "/photos/places", Destination = CloudDriveLinkDestination.Photos };

		public static readonly CloudDriveLink ForgotPassword = new CloudDriveLink { UrlPath = "/clouddrive/desktop/forgotpassword", Destination = CloudDriveLinkDestination.Account };

		public static readonly CloudDriveLink NewAccount = new CloudDriveLink { UrlPath = "/clouddrive/desktop/newuser", Destination = CloudDriveLinkDestination.Account };

		public static readonly CloudDriveLink ManageStorage = new CloudDriveLink { UrlPath = "/photos/storage", Destination = CloudDriveLinkDestination.Account };

		public static readonly CloudDriveLink UpgradePlan = new CloudDriveLink { UrlPath = "/clouddrive/desktop/upgrade", Destination = CloudDriveLinkDestination.Account };

		public static readonly CloudDriveLink Download = new CloudDriveLink { UrlPath = "/clouddrive/desktop", Destination = CloudDriveLinkDestination.Other };

		public static readonly CloudDriveLink WebFiles = new CloudDriveLink { UrlPath = "/clouddrive", UrlQuery = "sf=1", Destination = CloudDriveLinkDestination.Drive };

		public static readonly CloudDriveLink WebPhotos = new CloudDriveLink { UrlPath = "/photos", Destination = CloudDriveLinkDestination.Photos };

		public static readonly CloudDriveLink Help = new CloudDriveLink { UrlPath = "/clouddrive/desktop/help", Destination = CloudDriveLinkDestination.HelpContent };

		public static readonly CloudDriveLink SupportedTypesHelp = new CloudDriveLink { UrlPath = "/gp/help/customer/display.html", UrlQuery = "nodeId=201634590", Destination = CloudDriveLinkDestination.HelpContent };

		public static readonly CloudDriveLink LearnMorePrime = new CloudDriveLink { UrlPath = "/prime", Destination = CloudDriveLinkDestination.HelpContent };

		public static readonly CloudDriveLink DesktopPhotosHelp = new CloudDriveLink { UrlPath = "/desktopphotos", Destination = CloudDriveLinkDestination.HelpContent };

		public static readonly CloudDriveLink DesktopDeleteFaq = new CloudDriveLink { UrlPath = "/clouddrive/desktop/deletefaq", Destination = CloudDriveLinkDestination.HelpContent };

		public static readonly CloudDriveLink AmazonPhotosRebrandLearnMore = new CloudDriveLink { UrlPath = "/clouddrive/desktop", Destination = CloudDriveLinkDestination.HelpContent };

		/// <summary>
		/// Uses a non-http URI scheme with the pane selector inside UrlPath itself, so UrlQuery
		/// stays empty and Destination stays Other.
		/// </summary>
		public static readonly CloudDriveLink PhotosSystemPreferencePane = new CloudDriveLink { UrlPath = "x-apple.systempreferences:com.apple.preference.security?Privacy_Photos" };

		public static readonly CloudDriveLink AutomationSystemPreferencePane = new CloudDriveLink { UrlPath = "x-apple.systempreferences:com.apple.preference.security?Privacy_Automation" };

		/// <summary>
		/// Private so that links can only be created inside this class.
		/// </summary>
		private CloudDriveLink()
		{
		}

		/// <summary>
		/// Appends the node id to the folder path without encoding; a null id is rejected, while an
		/// empty id yields a path ending in a slash.
		/// </summary>
		public static CloudDriveLink GetDriveLinkForFolders(string nodeId)
		{
			if (nodeId == null)
				throw new ArgumentNullException(nameof(nodeId));
			return new CloudDriveLink { UrlPath = "/clouddrive/folder/" + nodeId, Destination = CloudDriveLinkDestination.Drive };
		}

		public static CloudDriveLink GetDriveLinkForFiles(string nodeId, string parentId)
		{
			if (nodeId == null)
				throw new ArgumentNullException(nameof(nodeId));
			if (parentId == null)
				throw new ArgumentNullException(nameof(parentId));
			// Parent comes before node: parent P and node N give /clouddrive/folder/P/N.
			return new CloudDriveLink { UrlPath = "/clouddrive/folder/" + parentId + "/" + nodeId, Destination = CloudDriveLinkDestination.Drive };
		}

		public static CloudDriveLink GetPrimePhotosLinkForFile(string nodeId)
		{
			if (nodeId == null)
				throw new ArgumentNullException(nameof(nodeId));
			return new CloudDriveLink { UrlPath = "/photos/all/gallery/" + nodeId, Destination = CloudDriveLinkDestination.Photos };
		}

		/// <summary>
		/// Year 2020 yields /photos/thisday/2020; the year is not range-checked, so 0 or negative
		/// values pass straight through as digits.
		/// </summary>
		public static CloudDriveLink GetThisDayLink(int year)
		{
			return new CloudDriveLink { UrlPath = $"/photos/thisday/{year}", Destination = CloudDriveLinkDestination.Photos };
		}

		public static CloudDriveLink GetThisDayLink()
		{
			// Keeps a trailing slash, so this path differs from the ThisDay preset, which has
			// none.
			return new CloudDriveLink { UrlPath = $"/photos/thisday/", Destination = CloudDriveLinkDestination.Photos };
		}

		public static CloudDriveLink GetThisDayLinkGalleryLink(string year, string nodeid)
		{
			if (year == null)
				throw new ArgumentNullException(nameof(year));
			if (nodeid == null)
				throw new ArgumentNullException(nameof(nodeid));
			// Year Y and node N give /photos/thisday/Y/gallery/N; both are inserted as given,
			// without encoding.
			return new CloudDriveLink { UrlPath = $"/photos/thisday/" + year + @"/gallery/" + nodeid, Destination = CloudDriveLinkDestination.Photos };
		}

		public static CloudDriveLink GetStoryLink(StoryInfo storyInfo)
		{
			if (storyInfo == null)
				throw new ArgumentNullException(nameof(storyInfo));
			// Only the story's Id is used, appended after /photos/stories/.
			return new CloudDriveLink { UrlPath = "/photos/stories/" + storyInfo.Id, Destination = CloudDriveLinkDestination.Photos };
		}

		public static CloudDriveLink GetThingsLink(string filter)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));
			// The filter is lowercased with the current culture and not encoded: Dogs gives
			// things=dogs&lcf=things.
			return new CloudDriveLink { UrlPath = "/photos/all", UrlQuery = $"things={filter.ToLower()}&lcf=things", Destination = CloudDriveLinkDestination.Photos };
		}

		public static CloudDriveLink GetDateLink([CanBeNull] string filter)
		{
			// A null filter falls back to NoDateWebLinkFilter, so the query always carries a
			// timeYear key; ABC gives timeYear=abc&lcf=time.
			return new CloudDriveLink
			{
				UrlPath = "/photos/all",
				UrlQuery = $"timeYear={filter?.ToLower() ?? NoDateWebLinkFilter}&lcf=time",
				Destination = CloudDriveLinkDestination.Photos
			};
		}

		public static CloudDriveLink GetLinkForSendFeedback(IDependencyResolver dependencyResolver)
		{
			if (dependencyResolver == null) throw new ArgumentNullException(nameof(dependencyResolver));
			// Created up front so that the success path and the fallback both fill in the same
			// instance; Destination is Feedback either way.
			var feedbackLink = new CloudDriveLink { Destination = CloudDriveLinkDestination.Feedback };
			try
			{
				// Any exception from resolving these services or building the query jumps to the
				// catch, so the new-style UrlPath is assigned only after every step succeeds.
				var environment = dependencyResolver.GetService<IEnvironment>();
				var customerInfo = dependencyResolver.GetService<ICustomerInfo>();
				var appInfo = dependencyResolver.GetService<IAppInfo>();
				var accountInfo = dependencyResolver.GetService<IAccountInfo>();

				var queryToAppend = GetQueryStringForFeedback(customerInfo, appInfo, environment, accountInfo);
				var baseDomain = GetDomainForFeedback(customerInfo.Region);
				var path = SendFeedbackUrlPath;

				// The query text is appended right after the path, with no separator added here.
				feedbackLink.UrlPath = $"https://{baseDomain}{path}{queryToAppend}";
			}
			catch (Exception e)
			{
				// The failure is logged and swallowed, so the method still returns a usable link.
				App.Logger.Error(e, "Error while getting feedback url. Using the old form");
				var domainProvider = dependencyResolver.GetService<IDomainProvider>();
				if (domainProvider != null)
				{
					// UriBuilder joins https, the provider's domain and the old form path into an
					// absolute URI.
					var uri = new UriBuilder { Scheme = Uri.UriSchemeHttps, Host = domainProvider.GetDomain(), Path = SendFeedbackOldForm.UrlPath };
					feedbackLink.UrlPath = uri.ToString();
				}
				else
				{
					// Last resort when no domain provider is available: a fixed absolute URI.
					feedbackLink.UrlPath = "https://www.photosapp.example/clouddrive/desktop/feedback";
				}
			}
			return feedbackLink;
		}

		private static string GetDomainForFeedback(string region)
		{
			// The EU check runs first, so an EU region gets the EU host before the switch is
			// consulted; JP and CN map to their own hosts, and any other region gets the default
			// host.
			return LocalizationHelper.IsEuropeanUnion(region)
				? "feedback-eu.photosapp.example"
				: region switch
				{
					"JP" => "feedback-jp.photosapp.example",
					"CN" => "feedback-cn.photosapp.example",
					_ => "feedback.photosapp.example",
				};
		}

		private static string GetQueryStringForFeedback(ICustomerInfo customerInfo, IAppInfo appInfo, IEnvironment environment, IAccountInfo accountInfo)
		{
			// Boolean fields are written with bool.ToString, so they read True or False; the
			// indexer sets exactly one value per key.
			var nameValues = new NameValueCollection
			{
				["directed_id"] = customerInfo.CustomerId,
				["build_version"] = appInfo.Version,
				["marketplace"] = environment.DomainProvider.GetMarketplaceId(),
				["language"] = environment.Localization.AmazonCulture,
				["os_version"] = environment.OS,
				["application_id"] = appInfo.InternalAppName,
				["client_id"] = appInfo.DeviceTypeId,
				["is_prime_customer"] = accountInfo.HasPrimeBenefit.ToString(),
				["prime_plan_id"] = accountInfo.HasPrimeBenefit.ToString(),
				["has_subscription"] = (accountInfo.Plans != null && accountInfo.Plans.Count > 0).ToString(),
				["cor"] = customerInfo.Region,
				["dsn"] = appInfo.DeviceSerialId
			};
			// plan_id appears only when there is at least one plan, which matches has_subscription
			// being True; plans A and B give plan_id=A|B.
			if (accountInfo.Plans != null && accountInfo.Plans.Count > 0)
			{
				nameValues.Add("plan_id", string.Join("|", accountInfo.Plans));
			}
			// Encoding and separators of the pairs are left to ToQueryString.
			return nameValues.ToQueryString();
		}
	}

}
