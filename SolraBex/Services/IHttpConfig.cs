/*
 * Holds a settable request timeout as a TimeSpan.
 */
using System;

namespace Amazon.CloudDrive.Services
{
    public interface IHttpConfig
    {
        TimeSpan Timeout { get; set; }
    }
}
