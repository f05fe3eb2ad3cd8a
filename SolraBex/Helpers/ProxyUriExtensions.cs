/*
 * Validates proxy settings. A host string passes unless Uri.CheckHostName classes it as Unknown,
 * and a port passes when it lies within IPEndPoint's inclusive MinPort to MaxPort range.
 */
using System;
using System.Net;

namespace Amazon.CloudDrive.Helpers
{
    public static class ProxyUriExtensions
    {
        public static bool IsHostNameValid(string ipAddress)
        {
            if (ipAddress == null) throw new ArgumentNullException(nameof(ipAddress));
            return Uri.CheckHostName(ipAddress) != UriHostNameType.Unknown;
        }

        public static bool IsPortNumberValid(int portNumber)
        {
            if (portNumber < IPEndPoint.MinPort)
            {
                return false;
            }
            else if (portNumber > IPEndPoint.MaxPort)
            {
                return false;
            }

            return true;
        }
    }
}
