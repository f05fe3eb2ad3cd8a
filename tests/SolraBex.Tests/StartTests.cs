using System;
using Amazon.CloudDrive;
using Xunit;

namespace SolraBex.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheBuiltAppIsWovenWithNullGuard()
        {
            Assert.True(FodySetup.NullGuardEnabled());
            FodySetup.Validate();
            Assert.Throws<ArgumentNullException>(() => FodySetup.PublicMethod_ShouldThrow_ArgumentNullException(null));
        }

        [Fact]
        public void TheStandInServerAnswersEndpointDiscoveryOnlyWithAToken()
        {
            using var server = new StandInServer();
            var answer = new System.Net.Http.HttpClient().GetAsync(server.Url + "/drive/v1/account/endpoint").Result;
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, answer.StatusCode);
        }
    }
}
