/*
 * Wraps the photo app's HTTP calls and returns each reply as a typed AmazonHttpResponse. Every
 * method except push registration builds its URL through GetUrl, which fetches the cached
 * endpoints and puts a path and an encoded query onto the host of the metadata URL. Each method
 * then builds a request through the base class, sends it through the shared client and reads the
 * body as the expected model. Push registration instead posts to the notifications endpoint from
 * app settings. Some GET calls also tag the request with a method name through
 * AmazonHttpRequestProperties.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Photos.Model;
using Amazon.CloudDrive.Services.PushNotifications.Model;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos
{
  public sealed class PhotosService : BaseService, IPhotosService
  {
    private readonly IAppSettings _appSettings;
    /// <summary>
    /// Read only by GetAccountFeatures, through TryInvoke at call time, so the customer id sent is
    /// whatever the holder yields at that moment, not at construction.
    /// </summary>
    private readonly Mutable<ICustomerInfo> _customerInfo;
    private readonly IEndpointsProvider _endpointsProvider;
    /// <summary>
    /// Sent as devicePlatform by both this-day calls; the account-state path uses its own DESKTOP
    /// segment instead.
    /// </summary>
    private const string DevicePlatform = "Desktop";

    public PhotosService(
      IHttpClient httpClient,
      IAppSettings appSettings,
      Mutable<ICustomerInfo> customerInfo,
      IEndpointsProvider endpointsProvider)
      : base(httpClient)
    {
      _appSettings = appSettings;
      _customerInfo = customerInfo;
      _endpointsProvider = endpointsProvider;
    }

    public async Task<AmazonHttpResponse<Amazon.CloudDrive.Services.CloudDrive.Model.Deployment>> GetUpdate(
      string dsn,
      string deviceTypeId,
      string customerRegion,
      OSType osType,
      Version osVersion,
      Version appVersion)
    {
      // Mac maps to MAC and every other OSType to WIN. ToString(2) keeps major.minor, so 10.15.7
      // is sent as 10.15, and ToString(3) sends 1.2.3 for the app; a Version with fewer components
      // than requested makes ToString throw ArgumentException.
      string str = await GetUrl("photoapp/v1/deployments/update", new System.Collections.Specialized.NameValueCollection()
      {
        {
          "dsn",
          dsn
        },
        {
          "deviceTypeId",
          deviceTypeId
        },
        {
          "customerRegion",
          customerRegion
        },
        {
          "osModel",
          osType == OSType.Mac ? "MAC" : "WIN"
        },
        {
          "osVersion",
          osVersion.ToString(2)
        },
        {
          "currentAppVersion",
          appVersion.ToString(3)
        }
      }.ToUrlEncodedQuery()).ConfigureAwait(false);
      HttpRequestMessage message = this.CreateRequest(HttpMethod.Get, str);
      // ConfigureAwait(false) is used on every await here, so continuations do not need to resume
      // on a captured synchronization context such as a UI thread.
      HttpResponseMessage response = await this.Client.SendAsync(message).ConfigureAwait(false);
      return await response.TryReadAsAmazonResponseAsync<Amazon.CloudDrive.Services.CloudDrive.Model.Deployment>().ConfigureAwait(false);
    }

    public async Task<AmazonHttpResponse<Amazon.CloudDrive.Services.PushNotifications.Model.RegisterResponse>> RegisterPushNotifications(
      RegisterRequest registerRequest)
    {
      if (registerRequest == null)
        throw new ArgumentNullException(nameof (registerRequest));
      // The URL is concatenated from settings rather than built by GetUrl, so this call never
      // waits on the endpoints provider.
      HttpRequestMessage message = this.CreateRequest(HttpMethod.Post, this._appSettings.NotificationsEndpoint + "/register");
      message.Content = this.AddJsonObjectContent(registerRequest, null);
      HttpResponseMessage response = await this.Client.SendAsync(message).ConfigureAwait(false);
      return await response.TryReadAsAmazonResponseAsync<Amazon.CloudDrive.Services.PushNotifications.Model.RegisterResponse>().ConfigureAwait(false);
    }

    public async Task<AmazonHttpResponse<ListPhotoCollectionResponse>> GetThisDayCollection(string nextToken = null)
    {
      // Local clock, so "this day" follows the machine's time zone; only day and month are sent,
      // matching that day across all years.
      DateTimeOffset dateTimeOffset = DateTimeOffset.Now;
      // nextToken is appended after encoding, escaped on its own; when it is null the parameter is
      // left out entirely.
      string str = await GetUrl("photoapp/apacs/v1/collections/this_day_filtered", new System.Collections.Specialized.NameValueCollection()
      {
        {
          "day",
          dateTimeOffset.Day.ToString()
        },
        {
          "month",
          dateTimeOffset.Month.ToString()
        },
        {
          "includeContents",
          "true"
        },
        {
          "devicePlatform",
          DevicePlatform
        }
      }.ToUrlEncodedQuery() + (nextToken == null ? "" : "&nextToken=" + Uri.EscapeDataString(nextToken))).ConfigureAwait(false);
      // The MethodName property travels with the request for the handling done by CreateRequest
      // and the client.
      HttpRequestMessage message = this.CreateRequest(HttpMethod.Get, str, new AmazonHttpRequestProperties()
      {
        MethodName = "ListCollections"
      });
      HttpResponseMessage response = await this.Client.SendAsync(message).ConfigureAwait(false);
      return await response.TryReadAsAmazonResponseAsync<ListPhotoCollectionResponse>().ConfigureAwait(false);
    }

    public async Task<AmazonHttpResponse<ThisDayContentResponse>> GetThisDayContent(
      string ownerId,
      int month,
      int day,
      int year,
      int offset,
      int limit)
    {
      System.Collections.Specialized.NameValueCollection nameValueCollection = new System.Collections.Specialized.NameValueCollection();
      nameValueCollection.Add("offset", offset.ToString());
      nameValueCollection.Add("limit", limit.ToString());
      nameValueCollection.Add("day", day.ToString());
      nameValueCollection.Add("month", month.ToString());
      nameValueCollection.Add("year", year.ToString());
      nameValueCollection.Add("devicePlatform", DevicePlatform);
      System.Collections.Specialized.NameValueCollection queryValues = nameValueCollection;
      // Numbers are not zero padded, so owner o1 with month 3, day 7 and year 21 gives the path
      // segment o1-3-7-21.
      string dateString = string.Format("{0}-{1}-{2}-{3}", ownerId, month, day, year);
      string str = await GetUrl(string.Format("photoapp/apacs/v1/collections/this_day_filtered/{0}/contents", dateString), queryValues.ToUrlEncodedQuery()).ConfigureAwait(false);
      HttpRequestMessage message = this.CreateRequest(HttpMethod.Get, str, new AmazonHttpRequestProperties()
      {
        MethodName = "GetThisDayContent"
      });
      HttpResponseMessage response = await this.Client.SendAsync(message).ConfigureAwait(false);
      return await response.TryReadAsAmazonResponseAsync<ThisDayContentResponse>().ConfigureAwait(false);
    }

    public async Task<AmazonHttpResponse<AccountFeaturesResponse>> GetAccountFeatures()
    {
      System.Collections.Specialized.NameValueCollection queryValues = new System.Collections.Specialized.NameValueCollection();
      // customerId comes from the customer info holder, and includes=upsell is a fixed query
      // value.
      queryValues.Add("customerId", this._customerInfo.TryInvoke<ICustomerInfo>().CustomerId);
      queryValues.Add("includes", "upsell");
      string str = await GetUrl("photoapp/v1/account/state/DESKTOP", queryValues.ToUrlEncodedQuery()).ConfigureAwait(false);
      HttpRequestMessage message = this.CreateRequest(HttpMethod.Get, str);
      HttpResponseMessage response = await this.Client.SendAsync(message).ConfigureAwait(false);
      return await response.TryReadAsAmazonResponseAsync<AccountFeaturesResponse>().ConfigureAwait(false);
    }

    public async Task<AmazonHttpResponse<GetStoriesResponse>> GetStories()
    {
      // A null query leaves the builder's query untouched, so the URL is just host plus path.
      string str = await GetUrl("photoapp/apacs/v1/stories", null).ConfigureAwait(false);
      HttpRequestMessage message = this.CreateRequest(HttpMethod.Get, str, new AmazonHttpRequestProperties()
      {
        MethodName = "GetStories"
      });
      HttpResponseMessage response = await this.Client.SendAsync(message).ConfigureAwait(false);
      return await response.TryReadAsAmazonResponseAsync<GetStoriesResponse>().ConfigureAwait(false);
    }

    public async Task<AmazonHttpResponse<CollageNarrativeResponse>> CreateCollageNarrative(
      params string[] nodeIds)
    {
      // A null array is rejected, but an empty array is passed on to the request body as is.
      if (nodeIds == null)
        throw new ArgumentNullException(nameof (nodeIds));
      string str = await GetUrl("photoapp/apacs/v1/collage/narratives", null).ConfigureAwait(false);
      HttpRequestMessage message = this.CreateRequest(HttpMethod.Post, str);
      message.Content = this.AddJsonObjectContent(new CollageNarrativeRequest(nodeIds), null);
      HttpResponseMessage response = await this.Client.SendAsync(message).ConfigureAwait(false);
      return await response.TryReadAsAmazonResponseAsync<CollageNarrativeResponse>().ConfigureAwait(false);
    }

    private async Task<string> GetUrl(string path, string query = null)
    {
      // Endpoints are requested on every call; any caching is up to the provider.
      AmazonHttpResponse<GetEndpointsResponse> amazonHttpResponse = await _endpointsProvider.GetCachedEndpoints().ConfigureAwait(false);
      var endpointsResponse = (GetEndpointsResponse)amazonHttpResponse;
      // Assigning Path replaces any path in the metadata URL, so only its scheme, host and port
      // survive; UriBuilder adds the leading slash to the relative path.
      var uriBuilder = new UriBuilder(endpointsResponse.metadataUrl) { Path = path };
      // The query is passed without a leading question mark; the UriBuilder.Query setter adds it.
      if (!string.IsNullOrEmpty(query))
        uriBuilder.Query = query;
      return uriBuilder.ToString();
    }
  }
}
