using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// Reading a resume-state reply. The md5 checks ask whether the state is about this content;
    /// a failed reply (e.g. 404, no upload known) is in none of the states.
    /// </summary>
    public static class NodeResumeResponseExtensions
    {
        public static bool IsRetryLater(this AmazonHttpResponse<GetNodeResumeResponse> response) => Is(response, NodeResumeState.RetryLater);

        public static bool IsResumeExpired(this AmazonHttpResponse<GetNodeResumeResponse> response) => Is(response, NodeResumeState.Expired);

        public static bool IsFailed(this AmazonHttpResponse<GetNodeResumeResponse> response, string md5) =>
            Is(response, NodeResumeState.Failed) && Md5Matches(response, md5);

        public static bool IsCompleting(this AmazonHttpResponse<GetNodeResumeResponse> response, string md5) =>
            Is(response, NodeResumeState.ReadyForCompletion) && Md5Matches(response, md5);

        public static bool IsCompleted(this AmazonHttpResponse<GetNodeResumeResponse> response, string md5) =>
            Is(response, NodeResumeState.Completed) && Md5Matches(response, md5) && response.Data.NodeId != null;

        /// <summary>
        /// An upload of this content is in progress on a known node, so the rest can be sent.
        /// </summary>
        public static bool IsResumable(this AmazonHttpResponse<GetNodeResumeResponse> response, string md5) =>
            Is(response, NodeResumeState.InProgress) && Md5Matches(response, md5) && response.Data.NodeId != null;

        /// <summary>
        /// No state, or a state about other content: the upload goes on as if nothing was known.
        /// </summary>
        public static bool ShouldIgnoreResumeState(this AmazonHttpResponse<GetNodeResumeResponse> response, string md5, CloudDriveIdType idType) =>
            response?.IsSuccessStatusCode != true || response.Data == null || !Md5Matches(response, md5);

        /// <summary>
        /// A successful reply whose state is none of the known ones.
        /// </summary>
        public static bool IsInUnknownResumableState(this AmazonHttpResponse<GetNodeResumeResponse> response)
        {
            if (response?.IsSuccessStatusCode != true || response.Data == null)
            {
                return false;
            }

            switch (response.Data.UploadState)
            {
                case NodeResumeState.RetryLater:
                case NodeResumeState.InProgress:
                case NodeResumeState.ReadyForCompletion:
                case NodeResumeState.Completed:
                case NodeResumeState.Failed:
                case NodeResumeState.Expired:
                    return false;
                default:
                    return true;
            }
        }

        private static bool Is(AmazonHttpResponse<GetNodeResumeResponse> response, string state) =>
            response?.IsSuccessStatusCode == true && response.Data?.UploadState == state;

        private static bool Md5Matches(AmazonHttpResponse<GetNodeResumeResponse> response, string md5) =>
            response.Data?.ExpectedMd5 == null || string.Equals(response.Data.ExpectedMd5, md5, StringComparison.OrdinalIgnoreCase);
    }
}
