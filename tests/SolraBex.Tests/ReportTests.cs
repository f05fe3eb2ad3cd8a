using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.PushNotifications;
using Amazon.CloudDrive.StartupTasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SolraBex.Tests
{
    /// <summary>The diagnostic report asked for by push reaches the stand-in server's DET endpoint.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Resolves straight from the app's container by type.
        /// </summary>
        static T Get<T>() => (T)App.DependencyLocator.GetService(typeof(T));

        [Fact]
        public void APushedGetReportUploadsTheDiagnosticReport()
        {
            using (var server = SignedIn())
            {
                // Single asserts that exactly one GetReport handler is registered.
                var handler = Get<IEnumerable<ICloudDriveEventHandler>>().OfType<GetReportNotificationEventHandler>().Single();
                handler.Subscribe(App.EventService);
                try
                {
                    using (var push = Get<IPushNotificationService>())
                    {
                        // Blocks on the connection so the push below is not sent before the client
                        // listens.
                        Assert.True(push.Connect().Result);
                        server.Push("{\"type\":\"GetReport\"}");
                        string sidecar = null;
                        var uploads = Path.Combine(server.Data, "uploads");
                        // Polls every 100 ms for up to 15 seconds, choosing the sidecar by its
                        // upload tag because other uploads can land in the same folder.
                        for (var until = DateTime.UtcNow.AddSeconds(15); sidecar == null && DateTime.UtcNow < until; Thread.Sleep(100))
                        {
                            sidecar = Directory.GetFiles(uploads, "*-det.json").FirstOrDefault(f => (string)JObject.Parse(File.ReadAllText(f))["headers"]["X-Upload-Tag"] == "report");
                        }
                        Assert.NotNull(sidecar);
                        Assert.Equal("Logs", (string)JObject.Parse(File.ReadAllText(sidecar))["headers"]["X-Content-Type"]);
                        // The uploaded body sits beside its sidecar, under the same name with a
                        // .body extension.
                        var body = File.ReadAllText(Path.ChangeExtension(sidecar, ".body"));
                        Assert.StartsWith("MFBS/1.0 1\n", body);
                        // The JSON event starts after the first blank line, following the
                        // "MFBS/1.0 1" line checked above.
                        Assert.Equal("snp.xray", (string)JObject.Parse(body.Substring(body.IndexOf("\n\n", StringComparison.Ordinal) + 2))["header"]["eventName"]);
                    }
                }
                finally
                {
                    handler.Unsubscribe();
                }
            }
        }

        // As SyncTests signs in: the app's container, every host at the stand-in server, a customer signed in there.
        static StandInServer SignedIn()
        {
            var server = new StandInServer();
            Directory.CreateDirectory(Constants.LocalStoragePath);
            var hosts = new JObject { ["NotificationsEndpoint"] = server.Url + "/v1/desktop/notifications", ["EnableBacktrace"] = false, ["SignInPageUrlFormat"] = server.Url + "/ap/signin?" };
            foreach (var key in new[] { "CloudDriveDiscoveryUrl", "TokenServiceUrl", "SettingsCdnUrl", "KillSwitchUrl", "DownloadsUrl", "UpdatesUrl", "InstallerUrl", "DetLogsUrl", "DeviceMetricsUrl", "CrashReportsUrl" })
            {
                hosts[key] = server.Url;
            }
            File.WriteAllText(Path.Combine(Constants.LocalStoragePath, "app-settings.json"), hosts.ToString());
            // Bootstraps only when no container exists, because another test class may already
            // have built one.
            if (App.DependencyLocator == null)
            {
                App.BootstrapDependencyInjection();
                App.BootstrapDirectories();
                App.BootstrapLogger();
                App.BootstrapMetricsService();
            }
            // Waits up to 100 × 50 ms = 5 s for the new settings; no assert here, so a slow load
            // shows up as a failure later.
            for (var i = 0; i < 100 && App.Settings.TokenServiceUrl != server.Url; i++)
            {
                Thread.Sleep(50);
            }
            // The verifier is 32 random bytes in base64url without padding, and the challenge is
            // the SHA-256 of its ASCII in the same encoding, matching the S256 method sent below.
            var verifier = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            // Redirects are off so the sign-in answer's Location header can be read for the code.
            var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var landing = http.GetAsync($"{server.Url}/ap/signin?code_challenge={challenge}&code_challenge_method=S256").Result.Headers.Location.ToString();
            // Takes everything after "authorization_code=" in the redirect as the code, unescaped
            // before it is posted.
            var code = landing.Substring(landing.IndexOf("authorization_code=", StringComparison.Ordinal) + "authorization_code=".Length);
            var token = JObject.Parse(http.PostAsync(server.Url + "/auth/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code", ["code"] = Uri.UnescapeDataString(code), ["code_verifier"] = verifier
            })).Result.Content.ReadAsStringAsync().Result);
            // Storing the refresh token lets the app act as the signed-in customer without a login
            // window.
            Get<ITokenProvider>().SetRefreshToken(new AmazonRefreshToken((string)token["refresh_token"]));
            // Both tasks run with an empty context, so the customer's services and databases exist
            // before push is used.
            foreach (var task in new[] { typeof(CustomerAutofacRegistrationTask), typeof(InitializeDatabasesTask) })
            {
                ((IStartupTask)App.DependencyLocator.GetService(task)).Run(StartupContext.Parse(new string[0])).Wait();
            }
            return server;
        }
    }
}
