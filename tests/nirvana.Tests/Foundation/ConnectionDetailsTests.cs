using com.lanritro.foundation.drivers;
using Xunit;

namespace nirvana.Tests.Foundation
{
    public class ConnectionDetailsTests
    {
        [Theory]
        [InlineData("nsp://host", fConnectionDetails.s_nsp, 9000)]
        [InlineData("nhp://host", fConnectionDetails.s_nhp, 80)]
        [InlineData("nsps://host", fConnectionDetails.s_nsps, 9443)]
        [InlineData("NHPS://host", fConnectionDetails.s_nhps, 443)]
        [InlineData("nsp://host:1234", fConnectionDetails.s_nsp, 1234)]
        public void SchemesAndDefaultPorts(string url, int type, int port)
        {
            fConnectionDetails details = new fConnectionDetails(url);
            Assert.Equal(type, details.getType());
            Assert.Equal("host", details.getHost());
            Assert.Equal(port, details.getPort());
        }

        [Fact]
        public void QueryGivesVirtualRealmAndInterRealm()
        {
            fConnectionDetails details = new fConnectionDetails("nhp://host:81/path?inter=true&virtualrealm=vr");
            Assert.Equal("path", details.getFile());
            Assert.Equal("vr", details.getVirtualName());
            Assert.True(details.getAllowForInterRealm());
        }

        [Theory]
        [InlineData("host:9000")]
        [InlineData("xyz://host")]
        [InlineData("nsp://:9000")]
        [InlineData("nsp://host:")]
        [InlineData("nspc://host")]
        public void BadUrlIsRefused(string url)
        {
            Assert.ThrowsAny<System.Exception>(() => new fConnectionDetails(url));
        }
    }
}
