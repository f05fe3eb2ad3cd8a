/*
 * Wraps a failed call's response in an exception whose response-shaped members read and write the
 * wrapped IBaseHttpResponse, so code that takes an IBaseHttpResponse can take the exception in its
 * place. The message is built once, at construction, from the method, URL, numeric status, error
 * type and Error, or ErrorDetails when Error is null.
 */
using System;
using System.Net;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// A failed service call raised as an exception; it exposes the response fields itself so it
    /// can be judged like a response (e.g. by the retry logic).
    /// </summary>
    public class AmazonHttpResponseException : Exception, IBaseHttpResponse
    {
        public AmazonHttpResponseException(IBaseHttpResponse response, Exception innerException = null)
            : base(FormatMessage(response), innerException)
        {
            // FormatMessage runs in the base constructor call before this check, which is why it
            // has its own null branch; a null response still ends in ArgumentNullException.
            Response = response ?? throw new ArgumentNullException(nameof(response));
        }

        public IBaseHttpResponse Response { get; }

        /// <summary>
        /// Setters write through to the wrapped response, so every holder of Response sees the
        /// change, but the exception message is not rebuilt.
        /// </summary>
        public string RequestMethod { get => Response.RequestMethod; set => Response.RequestMethod = value; }

        public string RequestUrl { get => Response.RequestUrl; set => Response.RequestUrl = value; }

        public string Error { get => Response.Error; set => Response.Error = value; }

        public string ErrorDetails { get => Response.ErrorDetails; set => Response.ErrorDetails = value; }

        public string ErrorType { get => Response.ErrorType; set => Response.ErrorType = value; }

        public bool IsSuccessStatusCode => Response.IsSuccessStatusCode;

        public HttpStatusCode StatusCode { get => Response.StatusCode; set => Response.StatusCode = value; }

        public string AmazonRequestId { get => Response.AmazonRequestId; set => Response.AmazonRequestId = value; }

        public string ETag { get => Response.ETag; set => Response.ETag = value; }

        /// <summary>
        /// E.g. GET u, status 404, ErrorType x, Error null, ErrorDetails d gives "GET u failed with
        /// 404 x: d".
        /// </summary>
        private static string FormatMessage(IBaseHttpResponse r) => r == null ? "No response." :
            $"{r.RequestMethod} {r.RequestUrl} failed with {(int)r.StatusCode} {r.ErrorType}: {r.Error ?? r.ErrorDetails}";
    }
}
