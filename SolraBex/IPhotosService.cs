/*
 * Declares the asynchronous service calls for fetching an update deployment, registering for push
 * notifications, paging This Day collections and content, and getting stories, account features
 * and a collage narrative. Each call returns an AmazonHttpResponse wrapping its typed result.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.PushNotifications.Model;
using Amazon.CloudDrive.Services.Photos.Model;

/// <summary>
/// Declared outside any namespace, so callers reach it without a using directive.
/// </summary>
public interface IPhotosService
{
   Task<AmazonHttpResponse<Deployment>> GetUpdate(string dsn, string deviceTypeId, string customerRegion, OSType osType, Version osVersion, Version appVersion);
   Task<AmazonHttpResponse<RegisterResponse>> RegisterPushNotifications(RegisterRequest registerRequest);
   /// <summary>
   /// A page after the first is asked for with the nextToken of the page before.
   /// </summary>
   Task<AmazonHttpResponse<ListPhotoCollectionResponse>> GetThisDayCollection(string nextToken = null);
   Task<AmazonHttpResponse<ThisDayContentResponse>> GetThisDayContent(string ownerId, int month, int day, int year, int offset, int limit);
   Task<AmazonHttpResponse<GetStoriesResponse>> GetStories();
   Task<AmazonHttpResponse<AccountFeaturesResponse>> GetAccountFeatures();
   /// <summary>
   /// params lets callers pass node ids one by one or as an array; with no arguments, nodeIds is an
   /// empty array.
   /// </summary>
   Task<AmazonHttpResponse<CollageNarrativeResponse>> CreateCollageNarrative(params string[] nodeIds);
}
