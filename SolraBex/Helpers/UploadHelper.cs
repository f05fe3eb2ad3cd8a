using System;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.Helpers
{
    public static class UploadHelper
    {
        /// <summary>
        /// Determine if retry is needed for a specific failed upload
        /// </summary>
        /// <param name="nodeResponse">Node response from upload.</param>
        /// <param name="md5">md5 from file.</param>
        /// <returns>True if we need to be retried, false otherwise</returns>
        public static bool RetryForNameConflict(this AmazonHttpResponse<Amazon.CloudDrive.Services.CloudDrive.Model.Node> nodeResponse, string md5)
        {
            if (nodeResponse == null) throw new ArgumentNullException(nameof(nodeResponse));
            if (md5 == null) throw new ArgumentNullException(nameof(md5));

            // A null Data or ContentProperties gives a null MD5, which counts as different from
            // md5, so such a conflict is retried.
            var node = nodeResponse.Data;
            // 409 conflict is returned when we attempt to add a duplicate name
            if ((int)nodeResponse.StatusCode == 409)
            {
				// Make sure we don't have an exact name + MD5 match.
				if (node?.ContentProperties?.MD5 != md5)
				{
					//Re-upload if only a name clash with other node.
					if (nodeResponse.ErrorType == "NAME_ALREADY_EXISTS" ||
                        nodeResponse.ErrorType == "NameAlreadyExists")
                    {
                        return true;
                    }
				}
            }

            return false;
        }
    }
}
