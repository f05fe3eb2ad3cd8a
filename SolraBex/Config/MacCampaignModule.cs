/*
 * Registers one shared campaign window service and a campaign view model that is created anew on
 * each resolve.
 */
using Amazon.CloudDrive.UI.CampaignWindow;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    public class MacCampaignModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<CampaignWindowService>().As<ICampaignWindowService>().SingleInstance();
            builder.RegisterType<CampaignViewModel>().AsSelf();
        }
    }
}
