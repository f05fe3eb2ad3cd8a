/*
 * Posts one batch file to the configured endpoint and deletes it once the server accepts it.
 * CreateRequestAsync wraps the file text, taken as comma-separated entry JSON, in a batch object
 * holding device serial, device type and the country and marketplace metadata captured at
 * construction. UploadMetricBatch sends that request and reports failures to the feedback provider
 * instead of throwing. A 400 response also deletes the file, while other failures leave it for a
 * later attempt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Amazon.Client.Metrics.Infrastructure;
using Newtonsoft.Json;

namespace Amazon.Client.Metrics.Uploader
{
    /// <summary>
    /// Processes metric batch files to create an HTTP request and deletes files when 
    /// the request succeeds.
    /// </summary>
    internal class MetricBatchUploader : IMetricBatchUploader
    {
        private readonly HttpClient _httpClient;
        private readonly IFileSystem _fileSystem;
        private readonly DeviceInfoManager _deviceInfoManager;
        private readonly IFeedbackProvider _feedbackProvider;
        private readonly IMetricsClientConfiguration _configuration;

        private const string StaticCredentialHeader = "x-credential-token";
        private const string ContentTypeValue = "application/json";

        private readonly Dictionary<string, string> _metaDataDictionary;

        public MetricBatchUploader(HttpClient httpClient, IFileSystem fileSystem, DeviceInfoManager deviceInfoManager, IFeedbackProvider feedbackProvider,
            IMetricsClientConfiguration configuration)
        {
            _httpClient = httpClient;
            _fileSystem = fileSystem;
            _deviceInfoManager = deviceInfoManager;
            _feedbackProvider = feedbackProvider;
            _configuration = configuration;

            // Values are read once here; the same dictionary is serialized into every request.
            _metaDataDictionary = new Dictionary<string, string>
                                  {
                                      {"CountryOfResidence", _deviceInfoManager.CountryOfResidence},
                                      {"MarketPlaceId", _deviceInfoManager.MarketPlaceId},
                                  };
        }

        public async Task UploadMetricBatch(string metricBatchPath)
        {
            HttpRequestMessage request = null;
            HttpResponseMessage response = null;

            try
            {
                request = await CreateRequestAsync(metricBatchPath);
                response = await _httpClient.SendAsync(request);

                // Any non-success status becomes an HttpRequestException, caught below with
                // response still set.
                response.EnsureSuccessStatusCode();

                _fileSystem.Delete(metricBatchPath);
            }
            catch (HttpRequestException e)
            {
                // Batch files with response status code 400 are irrecoverable
                // for example incase of post data oversize, respsonse code is 400 and
                // never succeeds and we should delete this file after failure.

                if (response != null && (response.StatusCode == HttpStatusCode.BadRequest))
                {
                    // Response is null when sending failed before a reply arrived, so only a
                    // server 400 removes the file.
                    _fileSystem.Delete(metricBatchPath);
                }

                _feedbackProvider.OnError(e);
            }
            catch (Exception exc)
            {
                // Other exceptions, such as an invalid endpoint URI, are reported and the file is
                // kept.
                _feedbackProvider.OnError(exc);
            }
        }

        private async Task<HttpRequestMessage> CreateRequestAsync(string metricBatchPath)
        {
            using (var ms = new MemoryStream())
            using (var sw = new StreamWriter(ms, Encoding.UTF8))
            using (var contentStream = _fileSystem.OpenFile(metricBatchPath))
            using (var contentReader = new StreamReader(contentStream, Encoding.UTF8))
            {
                // File content is inserted verbatim between the brackets, so it must already be
                // comma-separated entry objects; serial and type are concatenated as they are, so
                // they must not contain quotes or backslashes.
                string fileContent = await contentReader.ReadToEndAsync();
                sw.Write("{\"deviceSerialNumber\":\"" + _deviceInfoManager.DeviceSerialNumber + "\",\n");
                sw.Write("\"deviceType\":\"" + _deviceInfoManager.DeviceType + "\",\n");
                sw.Write("\"_type\":\"simpleMetricBatch\",\"tag\":\"DCMDotNet\",\n");
                sw.Write("\"metricEntries\":[");
                sw.Write(fileContent);
                sw.Write("],");
                sw.Write("\"metadata\":");
                sw.Write(JsonConvert.SerializeObject(_metaDataDictionary));
                sw.Write("}");

                // Pushes the writer's buffer into the MemoryStream; without it ToArray would
                // return a truncated body.
                sw.Flush();

                var request = new HttpRequestMessage(
                    HttpMethod.Post,
                    new Uri(_configuration.MetricBatchEndPoint));

                // ToArray copies the bytes, so the content stays valid after the using blocks
                // dispose the stream.
                request.Content = new ByteArrayContent(ms.ToArray());

                request.Content.Headers.ContentType =
                    new System.Net.Http.Headers.MediaTypeHeaderValue(ContentTypeValue);
                // The credential header carries the device type value.
                request.Headers.Add(StaticCredentialHeader, _deviceInfoManager.DeviceType);
                return request;
            }
        }

    }
}
