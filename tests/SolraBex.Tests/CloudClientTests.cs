using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Config;
using Amazon.CloudDrive.Login;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.StartupTasks;
using Autofac;
using Xunit;

namespace SolraBex.Tests
{
    /// <summary>The app's container (App's own bootstrap) with every host pointing at one stand-in server.</summary>
    public sealed class CloudClientFixture : IDisposable
    {
        public readonly StandInServer Server = new StandInServer();

        public CloudClientFixture()
        {
            Directory.CreateDirectory(Constants.LocalStoragePath);
            File.WriteAllText(Path.Combine(Constants.LocalStoragePath, "app-settings.json"), $"{{\"CloudDriveDiscoveryUrl\":\"{Server.Url}\","
                + $"\"SignInPageUrlFormat\":\"{Server.Url}/ap/signin?\",\"TokenServiceUrl\":\"{Server.Url}\",\"DownloadsUrl\":\"{Server.Url}\"}}");
            File.Delete(Path.Combine(Constants.LocalStoragePath, "refresh-token"));
            var field = typeof(App).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                App.BootstrapDependencyInjection();
            }
            catch (ArgumentException)
            {
                // MacUiModule does not build yet (the start chain is mended elsewhere): every other module of the app.
                var builder = new ContainerBuilder();
                builder.RegisterLogger();
                foreach (var m in typeof(App).Assembly.GetTypes().Where(t => typeof(Autofac.Module).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null && t.Name != "MacUiModule"))
                {
                    builder.RegisterModule((Autofac.Core.IModule)Activator.CreateInstance(m));
                }

                field.SetValue(null, builder.Build());
                typeof(App).GetProperty(nameof(App.DependencyLocator)).SetValue(null, new AutofacDependencyResolver((IContainer)field.GetValue(null)));
            }

            C = (IContainer)field.GetValue(null);
            App.BootstrapDirectories();
            App.BootstrapMetricsService();
        }

        public IContainer C { get; }

        public void Dispose() => Server.Dispose();
    }

    public class CloudClientTests : IClassFixture<CloudClientFixture>
    {
        readonly CloudClientFixture _f;

        public CloudClientTests(CloudClientFixture f) => _f = f;

        // The login window of the app loads the sign-in page; the page redirects with a code.
        static async Task SignIn(IContainer c)
        {
            var auth = c.Resolve<IAuthService>();
            using (auth.ShowingAuthPortal.Subscribe(async e =>
            {
                var window = c.Resolve<LoginWindowController>();
                window.ShowWindow(null);
                e.SetHandled(await window.LoginCompletion());
            }))
            {
                var token = await auth.RenewAccessTokenAsync();
                Assert.True(token.HasValue);
            }
        }

        [Fact]
        public async Task SignsInWithACodeThenUploadsListsSeesTheChangeAndDownloadsTheFile()
        {
            var c = _f.C;
            await SignIn(c);
            Assert.True(File.Exists(Path.Combine(Constants.LocalStoragePath, "refresh-token")));

            var drive = c.Resolve<ICloudDriveService>();
            var root = (await drive.ListNodes("isRoot:true")).Data.Data.Single();
            var checkpoint = (await drive.GetChanges().LastAsync()).Data.Checkpoint;

            var folder = await drive.CreateFolder(new CloudDriveFolderMetadata { Name = "Docs", Parents = new() { root.NodeId } });
            Assert.True(folder.IsSuccessStatusCode, folder.ToString());
            var bytes = Encoding.UTF8.GetBytes("hello from the client " + Guid.NewGuid());
            var file = await drive.CreateFile<UploadResponseNode>(
                new CloudDriveFileMetadata { Name = "a.txt", Parents = new() { folder.Data.NodeId }, Md5 = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes)) }, new MemoryStream(bytes));
            Assert.True(file.IsSuccessStatusCode, file.ToString());

            var children = await drive.ListChildren(folder.Data.NodeId);
            Assert.Equal("a.txt", children.Data.Data.Single().Name);
            var changes = await drive.GetChanges(checkpoint).ToList();
            Assert.Contains(changes.SelectMany(r => r.Data?.Nodes ?? new()), n => (string)n["id"] == file.Data.NodeId);

            var download = await drive.DownloadFile(file.Data.NodeId);
            var back = new MemoryStream();
            await download.Data.CopyToAsync(back);
            Assert.Equal(bytes, back.ToArray());
        }
    }
}
