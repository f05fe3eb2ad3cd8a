using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.StartupTasks;
using Xunit;

namespace SolraBex.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheBuiltAppIsWovenWithNullGuard()
        {
            // Checks that NullGuard weaving is on and valid, then that a public method throws
            // ArgumentNullException on null.
            Assert.True(FodySetup.NullGuardEnabled());
            FodySetup.Validate();
            Assert.Throws<ArgumentNullException>(() => FodySetup.PublicMethod_ShouldThrow_ArgumentNullException(null));
        }

        [Fact]
        public void TheStandInServerAnswersEndpointDiscoveryOnlyWithAToken()
        {
            using var server = new StandInServer();
            // The request carries no token, so the server answers 401 Unauthorized.
            var answer = new System.Net.Http.HttpClient().GetAsync(server.Url + "/drive/v1/account/endpoint").Result;
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, answer.StatusCode);
        }

        /// <summary>The start's steps, in the manager's order, as far as the first sign-in.</summary>
        [Fact]
        public void TheStartRunsItsStepsUpToTheFirstSignIn()
        {
            using var server = new StandInServer();
            var hosts = new[] { "CloudDriveDiscoveryUrl", "TokenServiceUrl", "SettingsCdnUrl", "KillSwitchUrl", "DownloadsUrl", "UpdatesUrl",
                "InstallerUrl", "DetLogsUrl", "DeviceMetricsUrl", "CrashReportsUrl", "ReleaseNotesUrl" };
            var json = "{" + string.Join(",", hosts.Select(h => $"\"{h}\":\"{server.Url}\"")) +
                $",\"SignInPageUrlFormat\":\"{server.Url}/ap/signin?\",\"NotificationsEndpoint\":\"{server.Url}/v1/desktop/notifications\",\"EnableBacktrace\":false}}";
            Directory.CreateDirectory(Constants.LocalStoragePath);
            File.WriteAllText(Path.Combine(Constants.LocalStoragePath, "app-settings.json"), json);
            // Without a refresh token the start must show the login window, which the asserts
            // below expect.
            File.Delete(Path.Combine(Constants.LocalStoragePath, "refresh-token"));
            if (App.DependencyLocator == null)
            {
                App.Init(StartupContext.Parse(new string[0]));
            }
            Until(() => App.Settings.TokenServiceUrl == server.Url);

            var args = StartupContext.Parse(new string[0]);
            // Reads the manager's private static Tasks array by reflection, so the test follows
            // the manager's own order; renaming that field breaks this line.
            var steps = (Type[])typeof(StartupTaskManager).GetField("Tasks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            try
            {
                // TakeWhile stops at LaunchStartupWindowTask, leaving it and every step after it
                // unrun.
                foreach (var type in steps.TakeWhile(t => t != typeof(LaunchStartupWindowTask)))
                {
                    var step = (IStartupTask)Locator.Current.GetService(type);
                    Assert.True(step != null, type.Name + " is not registered");
                    // Runs only the steps that ask to run, giving each 30 seconds.
                    if (step.ShouldRun(args).Result)
                    {
                        Assert.True(step.Run(args).Wait(TimeSpan.FromSeconds(30)), type.Name + " did not end");
                    }
                }

                Assert.True(args.CustomerWasShownLoginWindow);
                Assert.True(File.Exists(Path.Combine(Constants.LocalStoragePath, "refresh-token")));
            }
            finally
            {
                // Stops the workers the steps started so they do not run on into later tests.
                Locator.Current.GetService<IWorkersStateMachine>().StopAll().Wait(TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>The built program prints the bundle's version and ends with 0.</summary>
        [Fact]
        public void TheProgramPrintsItsBundleVersion()
        {
            var plist = XDocument.Load(TestEnvironment.Built("SolraBex", "SolraBex.app/Contents/Info.plist"));
            // A plist stores each value as the element right after its key, so the key's next node
            // holds the value.
            string Key(string name) => ((XElement)plist.Descendants("key").First(k => k.Value == name).NextNode).Value;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(TestEnvironment.Built("SolraBex", "SolraBex.dll"));
            start.ArgumentList.Add("--version");
            using var program = Process.Start(start);
            var output = program.StandardOutput.ReadToEnd();
            Assert.True(program.WaitForExit(60000));
            Assert.Equal(0, program.ExitCode);
            // Expected output is the short version and the commit id joined by a dot, e.g. "2.1.0"
            // and "abc" give "2.1.0.abc".
            Assert.Equal(Key("CFBundleShortVersionString") + "." + Key("CommitId"), output.Trim());
        }

        static void Until(Func<bool> condition)
        {
            // Polls every 50 ms for up to 10 seconds, then asserts once more.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }
    }
}
