/*
 * Checks how fConnectionDetails reads a URL: the query options inter and virtualrealm, the
 * protocol type and an shm path kept whole. It also checks the exact message of the plain
 * Exception thrown for each malformed URL.
 */
using com.lanritro.foundation.drivers;
using Xunit;

namespace nirvana.Tests.Foundation
{
    public class ConnectionDetailsTests
    {
        [Fact]
        public void QueryGivesVirtualRealmAndInterRealm()
        {
            fConnectionDetails details = new fConnectionDetails("nhp://host:81/path?inter=true&virtualrealm=vr");
            Assert.Equal("path", details.getFile());
            Assert.Equal("vr", details.getVirtualName());
            Assert.True(details.getAllowForInterRealm());
        }

        [Fact]
        public void ProtocolNameAndShmPathAreReadWhole()
        {
            Assert.Equal(fConnectionDetails.s_commet, new fConnectionDetails("commet://host:80").getType());
            Assert.Equal("/a/b", new fConnectionDetails("shm://host/a/b").getFile());
        }

        [Theory]
        [InlineData("host:9000", "No protocol supplied")]
        [InlineData("xyz://host", "Unknown protocol")]
        [InlineData("nsp://:9000", "Invalid host name")]
        [InlineData("nsp://host:", "Invalid port")]
        [InlineData("nspc://host", "Connect option not valid on nsp")]
        public void BadUrlIsRefused(string url, string message)
        {
            // Assert.Throws matches the exact type, so each refusal must be a base
            // System.Exception, not a subclass, and its Message must match the expected text word
            // for word.
            Assert.Equal(message, Assert.Throws<System.Exception>(() => new fConnectionDetails(url)).Message);
        }
    }
}
