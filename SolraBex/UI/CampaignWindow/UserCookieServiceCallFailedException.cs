/*
 * Signals that the cookie service returned a non-success response; the view model throws it with
 * the response text. The message constructor rejects a null message, and the two-argument one also
 * rejects a null inner exception.
 */
using System;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class UserCookieServiceCallFailedException : Exception
    {
        public UserCookieServiceCallFailedException()
        {
        }

        public UserCookieServiceCallFailedException(string message)
            : base(message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
        }

        public UserCookieServiceCallFailedException(string message, Exception innerException) :
            base(message, innerException)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (innerException == null)
            {
                throw new ArgumentNullException(nameof(innerException));
            }
        }
    }
}
