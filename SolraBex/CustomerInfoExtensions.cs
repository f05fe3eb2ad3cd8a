/*
 * Turns a fetched user profile into per-customer services. It builds the customer info, then
 * derives a settings store and a feedback-campaign store, each backed by a JSON file named after
 * the customer ID. All three are registered as constants with Splat's Locator before an event
 * announces that the settings exist, so handlers that resolve these services can find them.
 */
using System.IO;
using Splat;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive.Database.Settings;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Feedback;

namespace Amazon.CloudDrive
{
	public static class CustomerInfoExtensions
	{
		public static void RegisterCustomerAndCustomerSettingsWithAutoFac(this PandaGetUserProfileResponse profile)
		{
			var customerInfo = CustomerInfo.CreateFromPandaProfileResponse(profile);
			ICustomerSettings customerSettings = customerInfo.GetCustomerSettings();
			IFeedbackCampaignInteractions campaignInteractions = customerInfo.GetCampaignInteractions();

			Locator.CurrentMutable.RegisterConstant(customerInfo, typeof(ICustomerInfo));
			Locator.CurrentMutable.RegisterConstant(customerSettings, typeof(ICustomerSettings));
			Locator.CurrentMutable.RegisterConstant(campaignInteractions, typeof(IFeedbackCampaignInteractions));

			App.EventService.Publish(new CustomerSettingsAvailableEvent());
		}

		/// <summary>
		/// Expects IAppSettings to be registered already; the settings file lives under
		/// App.Info.LocalStoragePath.
		/// </summary>
		private static ICustomerSettings GetCustomerSettings(this ICustomerInfo customerInfo)
		{
			var appSettings = Locator.Current.GetService<IAppSettings>();
			return new CustomerSettings(
				new SettingsDatabase(Path.Combine(App.Info.LocalStoragePath, customerInfo.GetCustomerDatabaseFileName("settings.json"))),
				appSettings);
		}

		private static IFeedbackCampaignInteractions GetCampaignInteractions(this ICustomerInfo customerInfo)
		{
			var campaignInteractions = new FeedbackCampaignInteractions(
				new SettingsDatabase(Path.Combine(App.Info.LocalStoragePath, customerInfo.GetCustomerDatabaseFileName("feedback-campaign-interactions.json"))));
			return campaignInteractions;
		}

		/// <summary>
		/// Prefixes the name with the customer ID and a hyphen, so ID "A1" with "settings.json"
		/// gives "A1-settings.json", and each customer keeps separate files.
		/// </summary>
		public static string GetCustomerDatabaseFileName(this ICustomerInfo customerInfo, string fileName)
		{
			return customerInfo.CustomerId + "-" + fileName;
		}
	}
}
