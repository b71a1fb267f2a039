/*
 * Runs the token manager through WseExample and checks the order of the base policy's assertions.
 */
using System.Linq;
using CALVOVEX.Web.Services2.Design;
using Microsoft.Web.Services3.Design;
using Xunit;

namespace Tests
{
    public class WseTests
    {
        [Fact]
        public void TokenManagerAcceptsOnlyThePasswordStoredForTheUser()
        {
            // The same user name and password accepted for one user is refused for another, so
            // acceptance depends on the user and not on the pair merely matching.
            Assert.StartsWith("Token of alice accepted", Programs.Run("WseExample.exe", "alice alice"));
            Assert.StartsWith("Token of alice refused: Access Denied", Programs.Run("WseExample.exe", "alice secret"));
            Assert.StartsWith("Token of bob refused: Access Denied", Programs.Run("WseExample.exe", "bob bob"));
        }

        [Fact]
        public void BasePolicyHoldsItsAssertionsInOrder()
        {
            // Assertions must keep the order in which the policy gives them.
            Assert.Equal(new[] { typeof(UsernameOverTransportAssertion), typeof(RequireActionHeaderAssertion) },
                new CALVOVEXBasePolicy().Assertions.Select(assertion => assertion.GetType()));
        }
    }
}
