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
    }
}
