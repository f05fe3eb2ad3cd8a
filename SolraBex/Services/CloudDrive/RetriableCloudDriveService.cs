namespace Amazon.CloudDrive.Services.CloudDrive
{
    using Amazon.Auth.Map;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Services.CloudDrive.Model;
    using Serilog;
    using ILogger = Serilog.ILogger;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using NullGuard;
    using AllowNullAttribute = NullGuard.AllowNullAttribute;

    /// <summary>
    /// Every member of the class has the same shape: reject null required arguments, then hand a
    /// factory lambda to Retriable from RetriableCloudDriveServiceBase. The analyzer suppressions
    /// are needed because ICloudDriveService is implemented in full, which pulls in many model
    /// types and many members.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Required to offer the complete CloudDrive API")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required to offer the complete CloudDrive API")]
    [ExcludeFromCodeCoverage]
    public sealed class RetriableCloudDriveService : RetriableCloudDriveServiceBase, ICloudDriveService
    {
        /// <summary>
        /// This is the only CloudDriveService the wrapper talks to. It is assigned once in the
        /// constructor and never replaced, so every retry attempt of every call goes to the same
        /// instance.
        /// </summary>
        private readonly CloudDriveService _base;

        /// <summary>
        /// The base constructor call runs before this body, so RetriableCloudDriveServiceBase
        /// receives appSettings, logger, network and appStatus before they are checked here. If any
        /// of them is null, the base constructor is what runs into it first.
        /// </summary>
        public RetriableCloudDriveService([AllowNull] CloudDriveService @base, [AllowNull] IAppSettings appSettings, [AllowNull] ILogger logger, [AllowNull] INetworkDetector network, [AllowNull] IAppStatus appStatus)
            : base(appSettings, logger, network, appStatus)
        {
            // The checks run in parameter order, so when several arguments are null the exception
            // names the first one in the signature.
            if(@base == null)
            {
                throw new ArgumentNullException(nameof(@base), "[NullGuard] base is null.");
            }
            if(appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            }
            if(logger == null)
            {
                throw new ArgumentNullException(nameof(logger), "[NullGuard] logger is null.");
            }
            if(network == null)
            {
                throw new ArgumentNullException(nameof(network), "[NullGuard] network is null.");
            }
            if(appStatus == null)
            {
                throw new ArgumentNullException(nameof(appStatus), "[NullGuard] appStatus is null.");
            }
            // Assigned only after all five checks pass, so a constructed instance always holds a
            // non-null service.
            this._base = @base;
        }

        /// <summary>
        /// This event stream is handed straight through from the wrapped service and is not wrapped
        /// in Retriable. Subscribers see the wrapped service's own behaviour, including any errors
        /// it raises, with no retry.
        /// </summary>
        public IObservable<GetEndpointsResponse> EndpointsChanging
        {
            // AllowNull on the return means this getter may pass on a null from the wrapped
            // service without throwing, unlike the method wrappers below.
            [return: AllowNull]
            get
            {
                return this._base.EndpointsChanging;
            }
        }

        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.SetupAccount" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse> SetupAccount()
        {
            // The lambda is a factory, not a started call. Retriable can invoke it again for each
            // attempt, and each invocation starts a fresh remote call on the wrapped service.
            return this.Retriable<AmazonHttpResponse>(() =>
            {
                // This call has no parameters, so a retry repeats exactly the same request.
                return this._base.SetupAccount();
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::SetupAccount()' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetAccountInfo" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo()
        {
            // If Retriable itself returns null, the coalescing throw turns that into an
            // InvalidOperationException at call time. Failures of the remote call do not take this
            // path; they reach the caller through the returned task.
            return this.Retriable<AmazonHttpResponse<GetAccountInfoResponse>>(() =>
            {
                return this._base.GetAccountInfo();
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetAccountInfoResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetAccountInfo()' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetPreferences" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<GetPreferencesResponse>> GetPreferences()
        {
            return this.Retriable<AmazonHttpResponse<GetPreferencesResponse>>(() =>
            {
                return this._base.GetPreferences();
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetPreferencesResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetPreferences()' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetEndpoints" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints()
        {
            // Whether a successful result also pushes a value to EndpointsChanging is up to the
            // wrapped service. This wrapper adds nothing to that stream.
            return this.Retriable<AmazonHttpResponse<GetEndpointsResponse>>(() =>
            {
                return this._base.GetEndpoints();
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetEndpointsResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetEndpoints()' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetQuota(System.Boolean)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<GetQuotaResponse>> GetQuota(bool includeFamilyBenefit = true)
        {
            // includeFamilyBenefit defaults to true, so callers that omit it get the quota with
            // the family benefit included. The captured value is reused on every retry.
            return this.Retriable<AmazonHttpResponse<GetQuotaResponse>>(() =>
            {
                return this._base.GetQuota(includeFamilyBenefit);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetQuotaResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetQuota(System.Boolean)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetSubscriptions" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<GetSubscriptionsResponse>> GetSubscriptions()
        {
            return this.Retriable<AmazonHttpResponse<GetSubscriptionsResponse>>(() =>
            {
                return this._base.GetSubscriptions();
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetSubscriptionsResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetSubscriptions()' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetUsage" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<GetUsageResponse>> GetUsage()
        {
            return this.Retriable<AmazonHttpResponse<GetUsageResponse>>(() =>
            {
                return this._base.GetUsage();
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetUsageResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetUsage()' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.SetupSource(Amazon.CloudDrive.Services.CloudDrive.Model.SetupSourceRequest)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<SetupSourceResponse>> SetupSource([AllowNull] SetupSourceRequest requestObj)
        {
            // Argument checks run synchronously before Retriable is called. A null argument
            // therefore throws from the call itself, never from the awaited task, and it never
            // uses up a retry attempt.
            if(requestObj == null)
            {
                throw new ArgumentNullException(nameof(requestObj), "[NullGuard] requestObj is null.");
            }
            return this.Retriable<AmazonHttpResponse<SetupSourceResponse>>(() =>
            {
                // The same requestObj instance is passed to every attempt. Any change the wrapped
                // service makes to it during one attempt is visible to the next.
                return this._base.SetupSource(requestObj);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.SetupSourceResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::SetupSource(Amazon.CloudDrive.Services.CloudDrive.Model.SetupSourceRequest)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetChanges(System.String,System.Nullable{System.Int32},System.Nullable{System.Int32},System.Nullable{System.Int32},System.Nullable{System.Boolean},System.Boolean)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public IObservable<AmazonHttpResponse<GetChangesResponse>> GetChanges([AllowNull] string checkpoint = null, int? limit = null, int? chunkSize = null, int? maxNodes = null, bool? includePurged = null, bool continueToEnd = true)
        {
            // This is the one method that returns an IObservable instead of a Task, so it uses the
            // observable overload of Retriable. Nothing is sent until that observable is
            // subscribed.
            return this.Retriable<AmazonHttpResponse<GetChangesResponse>>(() =>
            {
                // Every attempt calls GetChanges with the captured checkpoint. A fresh invocation
                // of the factory therefore starts again from the caller's checkpoint, not from a
                // later one seen in earlier pages. continueToEnd defaults to true, and a null
                // checkpoint is passed through rather than rejected.
                return this._base.GetChanges(checkpoint, limit, chunkSize, maxNodes, includePurged, continueToEnd);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.IObservable`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetChangesResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetChanges(System.String,System.Nullable`1<System.Int32>,System.Nullable`1<System.Int32>,System.Nullable`1<System.Int32>,System.Nullable`1<System.Boolean>,System.Boolean)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.SetFileMetadata(System.String,Amazon.CloudDrive.Services.CloudDrive.CloudDriveFileMetadata)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<Node>> SetFileMetadata([AllowNull] string nodeId, [AllowNull] CloudDriveFileMetadata metadata)
        {
            // Only null is rejected. An empty nodeId passes the check and reaches the wrapped
            // service as given.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if(metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] metadata is null.");
            }
            return this.Retriable<AmazonHttpResponse<Node>>(() =>
            {
                return this._base.SetFileMetadata(nodeId, metadata);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::SetFileMetadata(System.String,Amazon.CloudDrive.Services.CloudDrive.CloudDriveFileMetadata)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.DownloadFile(System.String,System.Nullable{System.Int64},System.Nullable{System.Int64},System.Threading.CancellationToken)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<ObservableStream>> DownloadFile([AllowNull] string nodeId, long? byteFrom = null, long? byteTo = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // byteFrom and byteTo stay optional and are not validated here. The same range is
            // requested on every attempt, so a retry after a partial read fetches the whole range
            // again.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            // This is one of the few calls that pass cancellationToken to Retriable as well as to
            // the wrapped call. Cancelling can therefore also stop further attempts, not only the
            // transfer in progress.
            return this.Retriable<AmazonHttpResponse<ObservableStream>>(() =>
            {
                // Every attempt gets the same token, so once it is cancelled, any attempt
                // Retriable still starts receives an already cancelled token.
                return this._base.DownloadFile(nodeId, byteFrom, byteTo, cancellationToken);
            }, cancellationToken) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Helpers.ObservableStream>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::DownloadFile(System.String,System.Nullable`1<System.Int64>,System.Nullable`1<System.Int64>,System.Threading.CancellationToken)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.CreateFile``1(Amazon.CloudDrive.Services.CloudDrive.CloudDriveFileMetadata,System.IO.Stream,System.String,System.Nullable{Amazon.CloudDrive.Services.CloudDrive.SuppressFileUpload},System.Threading.CancellationToken)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<TResult>> CreateFile<TResult>([AllowNull] CloudDriveFileMetadata metadata, [AllowNull] Stream stream, [AllowNull] string localId = null, SuppressFileUpload? suppress = null, CancellationToken cancellationToken = default(CancellationToken)) where TResult : Node, IUploadConflictNode, new()
        {
            // localId and suppress stay optional and go through unchecked. Only metadata and
            // stream are required.
            if(metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] metadata is null.");
            }
            if(stream == null)
            {
                throw new ArgumentNullException(nameof(stream), "[NullGuard] stream is null.");
            }
            // The same Stream instance is handed to every attempt and this method does not rewind
            // it. Its position when a retry starts is whatever the previous attempt left.
            return this.Retriable<AmazonHttpResponse<TResult>>(() =>
            {
                // TResult must be a Node that implements IUploadConflictNode and has a
                // parameterless constructor. These constraints are repeated from the wrapped
                // method and must keep matching it for this call to compile.
                return this._base.CreateFile<TResult>(metadata, stream, localId, suppress, cancellationToken);
            }, cancellationToken) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::CreateFile(Amazon.CloudDrive.Services.CloudDrive.CloudDriveFileMetadata,System.IO.Stream,System.String,System.Nullable`1<Amazon.CloudDrive.Services.CloudDrive.SuppressFileUpload>,System.Threading.CancellationToken)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.OverwriteFile``1(Amazon.CloudDrive.Services.CloudDrive.CloudDriveFileMetadata,System.String,System.IO.Stream,System.String,System.Boolean,System.Int32,System.Threading.CancellationToken)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<TResult>> OverwriteFile<TResult>([AllowNull] CloudDriveFileMetadata metadata, [AllowNull] string nodeId, [AllowNull] Stream stream, [AllowNull] string md5, bool checkPreCondition = false, int previousContentVersion = 0, CancellationToken cancellationToken = default(CancellationToken)) where TResult : Node, IUploadConflictNode, new()
        {
            // All four reference arguments are required here, md5 included. checkPreCondition
            // defaults to false and previousContentVersion to 0, and both are reused unchanged on
            // every attempt.
            if(metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] metadata is null.");
            }
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if(stream == null)
            {
                throw new ArgumentNullException(nameof(stream), "[NullGuard] stream is null.");
            }
            if(md5 == null)
            {
                throw new ArgumentNullException(nameof(md5), "[NullGuard] md5 is null.");
            }
            // As with CreateFile, the stream is shared across attempts and cancellationToken is
            // also given to Retriable.
            return this.Retriable<AmazonHttpResponse<TResult>>(() =>
            {
                // Each attempt sends the same previousContentVersion. If the node changes between
                // attempts, the wrapped service decides whether a retry is rejected when
                // checkPreCondition is true.
                return this._base.OverwriteFile<TResult>(metadata, nodeId, stream, md5, checkPreCondition, previousContentVersion, cancellationToken);
            }, cancellationToken) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::OverwriteFile(Amazon.CloudDrive.Services.CloudDrive.CloudDriveFileMetadata,System.String,System.IO.Stream,System.String,System.Boolean,System.Int32,System.Threading.CancellationToken)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.UploadFile``1(Amazon.CloudDrive.Services.CloudDrive.UploadRequest,System.IO.Stream,System.String,System.Threading.CancellationToken)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<TResult>> UploadFile<TResult>([AllowNull] UploadRequest metadata, [AllowNull] Stream rawStream, [AllowNull] string md5, CancellationToken cancellationToken = default(CancellationToken)) where TResult : Node, IUploadConflictNode, new()
        {
            // Only rawStream and md5 are checked. metadata is marked AllowNull and goes to the
            // wrapped service as given, including null.
            if(rawStream == null)
            {
                throw new ArgumentNullException(nameof(rawStream), "[NullGuard] rawStream is null.");
            }
            if(md5 == null)
            {
                throw new ArgumentNullException(nameof(md5), "[NullGuard] md5 is null.");
            }
            // rawStream is reused unchanged on every attempt, and cancellationToken also governs
            // the retries.
            return this.Retriable<AmazonHttpResponse<TResult>>(() =>
            {
                return this._base.UploadFile<TResult>(metadata, rawStream, md5, cancellationToken);
            }, cancellationToken) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::UploadFile(Amazon.CloudDrive.Services.CloudDrive.UploadRequest,System.IO.Stream,System.String,System.Threading.CancellationToken)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.ResumeFile``1(Amazon.CloudDrive.Services.CloudDrive.Model.GetNodeResumeResponse,System.IO.Stream,System.String,System.Threading.CancellationToken)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<TResult>> ResumeFile<TResult>([AllowNull] GetNodeResumeResponse resumeInfo, [AllowNull] Stream stream, [AllowNull] string md5, CancellationToken cancellationToken = default(CancellationToken)) where TResult : Node, IUploadConflictNode, new()
        {
            // resumeInfo, stream and md5 are all required. The same resumeInfo goes to every
            // attempt, so each retry resumes from the point it describes, not from progress made
            // by an earlier attempt.
            if(resumeInfo == null)
            {
                throw new ArgumentNullException(nameof(resumeInfo), "[NullGuard] resumeInfo is null.");
            }
            if(stream == null)
            {
                throw new ArgumentNullException(nameof(stream), "[NullGuard] stream is null.");
            }
            if(md5 == null)
            {
                throw new ArgumentNullException(nameof(md5), "[NullGuard] md5 is null.");
            }
            // cancellationToken is passed to Retriable here too, as for the other stream
            // transfers.
            return this.Retriable<AmazonHttpResponse<TResult>>(() =>
            {
                return this._base.ResumeFile<TResult>(resumeInfo, stream, md5, cancellationToken);
            }, cancellationToken) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<TResult>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::ResumeFile(Amazon.CloudDrive.Services.CloudDrive.Model.GetNodeResumeResponse,System.IO.Stream,System.String,System.Threading.CancellationToken)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.SetFolderMetadata(System.String,Amazon.CloudDrive.Services.CloudDrive.CloudDriveFolderMetadata)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<Node>> SetFolderMetadata([AllowNull] string nodeId, [AllowNull] CloudDriveFolderMetadata metadata)
        {
            // Both arguments are required. The metadata object is shared by every attempt.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if(metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] metadata is null.");
            }
            return this.Retriable<AmazonHttpResponse<Node>>(() =>
            {
                return this._base.SetFolderMetadata(nodeId, metadata);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::SetFolderMetadata(System.String,Amazon.CloudDrive.Services.CloudDrive.CloudDriveFolderMetadata)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.CreateFolder(Amazon.CloudDrive.Services.CloudDrive.CloudDriveFolderMetadata,System.String)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<Node>> CreateFolder([AllowNull] CloudDriveFolderMetadata metadata, [AllowNull] string localId = null)
        {
            // localId is optional and may be null. A retry sends the same localId again.
            if(metadata == null)
            {
                throw new ArgumentNullException(nameof(metadata), "[NullGuard] metadata is null.");
            }
            return this.Retriable<AmazonHttpResponse<Node>>(() =>
            {
                return this._base.CreateFolder(metadata, localId);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::CreateFolder(Amazon.CloudDrive.Services.CloudDrive.CloudDriveFolderMetadata,System.String)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.AddPropertyToNode(System.String,System.String,System.String,System.String)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<PropertyResponse>> AddPropertyToNode([AllowNull] string nodeId, [AllowNull] string owner, [AllowNull] string key, [AllowNull] string value)
        {
            // All four strings are required. Empty strings are not rejected and go to the wrapped
            // service.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if(owner == null)
            {
                throw new ArgumentNullException(nameof(owner), "[NullGuard] owner is null.");
            }
            if(key == null)
            {
                throw new ArgumentNullException(nameof(key), "[NullGuard] key is null.");
            }
            if(value == null)
            {
                throw new ArgumentNullException(nameof(value), "[NullGuard] value is null.");
            }
            // Each attempt sends the same key and value, so a retry after a request that actually
            // succeeded writes the same value again.
            return this.Retriable<AmazonHttpResponse<PropertyResponse>>(() =>
            {
                return this._base.AddPropertyToNode(nodeId, owner, key, value);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.PropertyResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::AddPropertyToNode(System.String,System.String,System.String,System.String)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetPropertyFromNode(System.String,System.String,System.String)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<PropertyResponse>> GetPropertyFromNode([AllowNull] string nodeId, [AllowNull] string owner, [AllowNull] string key)
        {
            // nodeId, owner and key must all be non-null. The read is repeated unchanged on retry.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if(owner == null)
            {
                throw new ArgumentNullException(nameof(owner), "[NullGuard] owner is null.");
            }
            if(key == null)
            {
                throw new ArgumentNullException(nameof(key), "[NullGuard] key is null.");
            }
            // No cancellation token is taken, so once started, only Retriable's own rules end the
            // attempts.
            return this.Retriable<AmazonHttpResponse<PropertyResponse>>(() =>
            {
                return this._base.GetPropertyFromNode(nodeId, owner, key);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.PropertyResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetPropertyFromNode(System.String,System.String,System.String)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.DeletePropertyFromNode(System.String,System.String,System.String)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse> DeletePropertyFromNode([AllowNull] string nodeId, [AllowNull] string owner, [AllowNull] string key)
        {
            // The same three arguments are required as for GetPropertyFromNode.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if(owner == null)
            {
                throw new ArgumentNullException(nameof(owner), "[NullGuard] owner is null.");
            }
            if(key == null)
            {
                throw new ArgumentNullException(nameof(key), "[NullGuard] key is null.");
            }
            // A retry repeats the delete with the same nodeId, owner and key. How a repeated
            // delete of an already removed property is reported depends on the wrapped service.
            return this.Retriable<AmazonHttpResponse>(() =>
            {
                return this._base.DeletePropertyFromNode(nodeId, owner, key);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::DeletePropertyFromNode(System.String,System.String,System.String)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.ListPropertyOnNode(System.String,System.String)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<ListPropertiesResponse>> ListPropertyOnNode([AllowNull] string nodeId, [AllowNull] string owner)
        {
            // Only nodeId and owner are required. There are no paging arguments, so every attempt
            // asks for the same list.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if(owner == null)
            {
                throw new ArgumentNullException(nameof(owner), "[NullGuard] owner is null.");
            }
            return this.Retriable<AmazonHttpResponse<ListPropertiesResponse>>(() =>
            {
                return this._base.ListPropertyOnNode(nodeId, owner);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.ListPropertiesResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::ListPropertyOnNode(System.String,System.String)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.ListChildren(System.String,System.String,System.String,System.String,System.Nullable{System.Int32},System.String,System.Nullable{System.Boolean})" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<ListChildrenResponse>> ListChildren([AllowNull] string parentNodeId, [AllowNull] string filters = null, [AllowNull] string startToken = null, [AllowNull] string sort = null, int? limit = null, [AllowNull] string assetMapping = null, bool? tempLink = null)
        {
            // Only parentNodeId is required. Filters, paging token, sort, limit, assetMapping and
            // tempLink are all optional and go through as given, nulls included.
            if(parentNodeId == null)
            {
                throw new ArgumentNullException(nameof(parentNodeId), "[NullGuard] parentNodeId is null.");
            }
            return this.Retriable<AmazonHttpResponse<ListChildrenResponse>>(() =>
            {
                // startToken is captured, so each retry asks for the same page again instead of
                // advancing.
                return this._base.ListChildren(parentNodeId, filters, startToken, sort, limit, assetMapping, tempLink);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.ListChildrenResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::ListChildren(System.String,System.String,System.String,System.String,System.Nullable`1<System.Int32>,System.String,System.Nullable`1<System.Boolean>)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.ListNodes(System.String,System.String,System.String,System.Nullable{System.Int32},System.String,System.Nullable{System.Boolean})" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<ListNodesResponse>> ListNodes([AllowNull] string filters = null, [AllowNull] string startToken = null, [AllowNull] string sort = null, int? limit = null, [AllowNull] string assetMapping = null, bool? tempLink = null)
        {
            // No argument is required. Calling it with all defaults passes nulls for every option,
            // and the wrapped service decides what that means.
            return this.Retriable<AmazonHttpResponse<ListNodesResponse>>(() =>
            {
                return this._base.ListNodes(filters, startToken, sort, limit, assetMapping, tempLink);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.ListNodesResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::ListNodes(System.String,System.String,System.String,System.Nullable`1<System.Int32>,System.String,System.Nullable`1<System.Boolean>)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetReupdateList(System.String,System.Int32)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<NodeIdListResponse>> GetReupdateList([AllowNull] string startToken = null, int limit = 200)
        {
            // limit defaults to 200 and is not range-checked here. Zero or negative values go
            // straight to the wrapped service.
            return this.Retriable<AmazonHttpResponse<NodeIdListResponse>>(() =>
            {
                return this._base.GetReupdateList(startToken, limit);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.NodeIdListResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetReupdateList(System.String,System.Int32)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.DownloadThumbnail(System.String,System.String,System.String,System.String,System.String,System.String,System.Nullable{System.Int32})" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        public Task<AmazonHttpResponse<ObservableStream>> DownloadThumbnail([AllowNull] string nodeId, [AllowNull] string ownerId = null, [AllowNull] string viewBox = null, [AllowNull] string fit = null, [AllowNull] string cropOffset = null, [AllowNull] string cropSize = null, int? quality = null)
        {
            // Only nodeId is required. The crop, fit, viewBox and quality options are optional,
            // and quality is passed as an int? with no range check.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            // This download takes no cancellation token, unlike DownloadFile, so a caller cannot
            // stop its retries through this method.
            return this.Retriable<AmazonHttpResponse<ObservableStream>>(() =>
            {
                return this._base.DownloadThumbnail(nodeId, ownerId, viewBox, fit, cropOffset, cropSize, quality);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Helpers.ObservableStream>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::DownloadThumbnail(System.String,System.String,System.String,System.String,System.String,System.String,System.Nullable`1<System.Int32>)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetNodeIdForLocalId(System.String)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        public Task<AmazonHttpResponse<GetNodeIdForLocalIdResponse>> GetNodeIdForLocalId([AllowNull] string localId)
        {
            // localId is required. Only null is rejected; an empty id still reaches the wrapped
            // service.
            if(localId == null)
            {
                throw new ArgumentNullException(nameof(localId), "[NullGuard] localId is null.");
            }
            return this.Retriable<AmazonHttpResponse<GetNodeIdForLocalIdResponse>>(() =>
            {
                return this._base.GetNodeIdForLocalId(localId);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetNodeIdForLocalIdResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetNodeIdForLocalId(System.String)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetNode(System.String)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<Node>> GetNode([AllowNull] string nodeId)
        {
            // nodeId must be non-null. A retry fetches the same node again.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            return this.Retriable<AmazonHttpResponse<Node>>(() =>
            {
                return this._base.GetNode(nodeId);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetNode(System.String)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetNodeResume(System.String,Amazon.CloudDrive.Services.CloudDriveIdType)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<GetNodeResumeResponse>> GetNodeResume([AllowNull] string id, CloudDriveIdType resumeIdType)
        {
            // resumeIdType is an enum and so cannot be null. It is not checked for being a defined
            // value, and only id is validated.
            if(id == null)
            {
                throw new ArgumentNullException(nameof(id), "[NullGuard] id is null.");
            }
            return this.Retriable<AmazonHttpResponse<GetNodeResumeResponse>>(() =>
            {
                return this._base.GetNodeResume(id, resumeIdType);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.GetNodeResumeResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetNodeResume(System.String,Amazon.CloudDrive.Services.CloudDriveIdType)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.DeleteNode(System.String,System.Boolean)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse> DeleteNode([AllowNull] string nodeId, bool recurse = false)
        {
            // recurse defaults to false here, while TrashNode defaults it to true. Callers that
            // rely on the defaults get different depth behaviour from the two calls.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            return this.Retriable<AmazonHttpResponse>(() =>
            {
                // A retry after a delete that actually went through asks to delete the same node
                // again.
                return this._base.DeleteNode(nodeId, recurse);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::DeleteNode(System.String,System.Boolean)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.PatchNode(System.String,Amazon.CloudDrive.Services.CloudDrive.Model.INodeChange)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<Node>> PatchNode([AllowNull] string nodeId, [AllowNull] INodeChange nodeChanges)
        {
            // Both nodeId and nodeChanges are required. The same change object is sent on every
            // attempt.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            if(nodeChanges == null)
            {
                throw new ArgumentNullException(nameof(nodeChanges), "[NullGuard] nodeChanges is null.");
            }
            return this.Retriable<AmazonHttpResponse<Node>>(() =>
            {
                return this._base.PatchNode(nodeId, nodeChanges);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::PatchNode(System.String,Amazon.CloudDrive.Services.CloudDrive.Model.INodeChange)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.MoveNode(System.String,System.String,System.String,Amazon.CloudDrive.Services.CloudDriveConflictResolution)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<Node>> MoveNode([AllowNull] string fromParentId, [AllowNull] string toParentId, [AllowNull] string nodeId, CloudDriveConflictResolution cloudDriveConflictResolutionType)
        {
            // All three ids are required. The conflict resolution is an enum value, so it has no
            // null check.
            if(fromParentId == null)
            {
                throw new ArgumentNullException(nameof(fromParentId), "[NullGuard] fromParentId is null.");
            }
            if(toParentId == null)
            {
                throw new ArgumentNullException(nameof(toParentId), "[NullGuard] toParentId is null.");
            }
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            return this.Retriable<AmazonHttpResponse<Node>>(() =>
            {
                // A retry repeats the move with the original fromParentId. If an earlier attempt
                // already moved the node, the wrapped service decides how that mismatch is
                // reported.
                return this._base.MoveNode(fromParentId, toParentId, nodeId, cloudDriveConflictResolutionType);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::MoveNode(System.String,System.String,System.String,Amazon.CloudDrive.Services.CloudDriveConflictResolution)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.TrashNode(System.String,System.Boolean)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<Node>> TrashNode([AllowNull] string nodeId, bool recurse = true)
        {
            // recurse defaults to true, so by default trashing a folder takes its children with
            // it, unlike DeleteNode.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            return this.Retriable<AmazonHttpResponse<Node>>(() =>
            {
                return this._base.TrashNode(nodeId, recurse);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::TrashNode(System.String,System.Boolean)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.RestoreTrashedNode(System.String)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.ArgumentNullException" />
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<Node>> RestoreTrashedNode([AllowNull] string nodeId)
        {
            // Only nodeId is required. A retry asks to restore the same node again.
            if(nodeId == null)
            {
                throw new ArgumentNullException(nameof(nodeId), "[NullGuard] nodeId is null.");
            }
            return this.Retriable<AmazonHttpResponse<Node>>(() =>
            {
                return this._base.RestoreTrashedNode(nodeId);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.Node>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::RestoreTrashedNode(System.String)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetAggregation(Amazon.CloudDrive.Services.CloudDrive.Model.AggregationCategory,Amazon.CloudDrive.Services.CloudDrive.Model.AggregationContext,System.Nullable{System.UInt32},Amazon.CloudDrive.Services.CloudDrive.Model.AggregationGroupBy)" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<AggregationResponse>> GetAggregation(AggregationCategory category, AggregationContext aggregationContext, uint? limit = null, AggregationGroupBy groupBy = AggregationGroupBy.None)
        {
            // Every parameter is a value type or nullable value type, so there is nothing to
            // reject before the call. limit is a uint?, which rules out negative values, and null
            // leaves the limit to the wrapped service.
            return this.Retriable<AmazonHttpResponse<AggregationResponse>>(() =>
            {
                return this._base.GetAggregation(category, aggregationContext, limit, groupBy);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.AggregationResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetAggregation(Amazon.CloudDrive.Services.CloudDrive.Model.AggregationCategory,Amazon.CloudDrive.Services.CloudDrive.Model.AggregationContext,System.Nullable`1<System.UInt32>,Amazon.CloudDrive.Services.CloudDrive.Model.AggregationGroupBy)' is null.");
        }
        /// <summary>
        ///  Wrapper that invokes a version of <see cref="M:Amazon.CloudDrive.Services.CloudDrive.CloudDriveService.GetSearchKey(Amazon.CloudDrive.Services.CloudDrive.Model.SearchContext,System.String,Amazon.CloudDrive.Services.CloudDrive.Model.SortOrder,System.Nullable{System.UInt32})" />.
        ///  This version is intended to deal with more Retriable network and server exceptions.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException" />
        public Task<AmazonHttpResponse<SearchKeyResponse>> GetSearchKey(SearchContext searchContext, [AllowNull] string filter = null, SortOrder sortOrder = SortOrder.Descending, uint? limit = null)
        {
            // searchContext and sortOrder are enums, filter is optional and limit is a uint?, so
            // no argument check is needed. sortOrder defaults to Descending.
            return this.Retriable<AmazonHttpResponse<SearchKeyResponse>>(() =>
            {
                return this._base.GetSearchKey(searchContext, filter, sortOrder, limit);
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.Services.AmazonHttpResponse`1<Amazon.CloudDrive.Services.CloudDrive.Model.SearchKeyResponse>> Amazon.CloudDrive.Services.CloudDrive.RetriableCloudDriveService::GetSearchKey(Amazon.CloudDrive.Services.CloudDrive.Model.SearchContext,System.String,Amazon.CloudDrive.Services.CloudDrive.Model.SortOrder,System.Nullable`1<System.UInt32>)' is null.");
        }
    }
}
