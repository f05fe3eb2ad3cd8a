using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.StartupTasks;
using Autofac;
using Xunit;

namespace SolraBex.Tests
{
    /// <summary>The app's real container, bootstrapped as App.Init does, resolves what the startup lists resolve, in the order startup resolves it.</summary>
    public class ContainerTests
    {
        [Fact]
        public void StartupStepsWorkersAndCustomerServicesResolve()
        {
            App.BootstrapDependencyInjection();
            App.BootstrapDirectories();
            App.BootstrapLogger();
            App.BootstrapMetricsService();
            var c = (IContainer)typeof(App).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var steps = Steps(typeof(StartupTaskManager));
            var customerStep = Array.IndexOf(steps, typeof(CustomerAutofacRegistrationTask));
            var failed = new List<string>();

            // Steps up to the customer registration, and the workers and windows they resolve (their type arguments), resolve with no customer known yet.
            Resolve(c, steps.Take(customerStep + 1), failed);
            new PandaGetUserProfileResponse { user_id = "A1CONTAINER", name = "Container Tester", email = "c@example.com" }.RegisterCustomerAndCustomerSettingsWithAutoFac();
            // Then the later steps (and those a reopen runs), their workers and the customer's services.
            Resolve(c, steps.Skip(customerStep + 1).Concat(Steps(typeof(ExternalStartupTaskManager)))
                .Concat(new[] { typeof(ICustomerInfo), typeof(ICustomerSettings), typeof(IFeedbackCampaignInteractions), typeof(Mutable<ICustomerSettings>) }), failed);
            Assert.True(failed.Count == 0, string.Join("\n", failed));
        }

        static Type[] Steps(Type manager) => (Type[])manager.GetField("Tasks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        static void Resolve(IContainer c, IEnumerable<Type> types, List<string> failed)
        {
            foreach (var t in types.SelectMany(t => t.IsGenericType ? new[] { t, t.GetGenericArguments()[0] } : new[] { t }).Distinct())
            {
                try
                {
                    Assert.NotNull(c.Resolve(t));
                }
                catch (Exception e)
                {
                    failed.Add(t + ": " + e.GetBaseException().Message);
                }
            }
        }
    }
}
