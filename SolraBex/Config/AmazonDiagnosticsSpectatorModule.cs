/*
 * Registers five uploader classes by their concrete types only, so consumers must ask for the
 * classes themselves rather than an interface; none is marked SingleInstance, so each resolve
 * creates a new uploader.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics;
using Amazon.Diagnostics.Spectator.Shared;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    internal class AmazonDiagnosticsSpectatorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<CrashReportUploader>().AsSelf();
            builder.RegisterType<KindleLogFormat10Uploader>().AsSelf();
            builder.RegisterType<BusinessMetricUploader>().AsSelf();
            builder.RegisterType<LogUploader>().AsSelf();
            builder.RegisterType<XrayReportUploader>().AsSelf();
        }
    }
}
