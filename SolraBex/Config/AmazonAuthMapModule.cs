/*
 * Wires the auth library's services to app implementations; registrations marked SingleInstance
 * share one object for the container's lifetime, and the rest get a new object on each resolve.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.Authentication;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    internal class AmazonAuthMapModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SolraBexAuthPortalUrl>().As<IAuthPortalUrl>().SingleInstance();
            builder.RegisterType<ClientIdProvider>().As<IClientIdProvider>();
            builder.RegisterType<DomainProvider>().As<Auth.Map.IDomainProvider>();
            builder.RegisterType<FraudMetadata>().As<IFraudMetadata>();
            builder.RegisterType<MAPMetadata>().As<IMAPMetadata>();
            builder.RegisterType<NetworkDetector>().As<INetworkDetector>().SingleInstance();
            builder.RegisterType<AuthService>().As<IAuthService>().SingleInstance();
            // PandaService stays resolvable by its concrete type, while anything asking for
            // IPandaService receives RetriablePandaService instead.
            builder.RegisterType<PandaService>().SingleInstance();
            builder.RegisterType<RetriablePandaService>().As<IPandaService>().SingleInstance();
            builder.RegisterType<EncryptedFileTokenProvider>().As<ITokenProvider>().SingleInstance();
            // This is a per-resolve registration; each instance reads the token service URL and
            // the retry and timeout values from app settings on every property access rather than
            // caching them.
            builder.RegisterType<AmazonPandaSettings>().As<IPandaSettings>();
            builder.RegisterType<AppRestartAuthPortalWindow>().As<IAuthPortalWindow>().SingleInstance();
            builder.RegisterType<AppRestartInvalidRefreshTokenHandler>().As<IInvalidRefreshTokenHandler>();
            builder.RegisterType<Infrastructure.Environment>().As<IEnvironment>().SingleInstance();
            // One logger instance is shared by all components that resolve the library's logger
            // interface.
            builder.RegisterType<AmazonAuthLogger>().As<Auth.Map.ILogger>().SingleInstance();
        }
    }
}
