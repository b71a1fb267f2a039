using System.Linq;
using CALVOVEX.Web.Services2.Design;
using CALVOVEX.Web.Services2.Security;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;
using Xunit;

namespace Tests
{
    public class WseTests
    {
        [Fact]
        public void TokenManagerAcceptsOnlyAPasswordEqualToTheUserName()
        {
            CALVOVEXBaseUsernameTokenManager manager = new CALVOVEXBaseUsernameTokenManager();
            manager.VerifyToken(new UsernameToken("alice", "alice"));
            Assert.Equal("Access Denied", Assert.Throws<SecurityFault>(() => manager.VerifyToken(new UsernameToken("alice", "secret"))).Message);
        }

        [Fact]
        public void BasePolicyHoldsItsAssertionsInOrder()
        {
            Assert.Equal(new[] { typeof(UsernameOverTransportAssertion), typeof(RequireActionHeaderAssertion) },
                new CALVOVEXBasePolicy().Assertions.Select(assertion => assertion.GetType()));
        }
    }
}
