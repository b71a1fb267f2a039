// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which no registry serves: only what this code base uses.
using System.Collections.Generic;

namespace Microsoft.Web.Services3.Design
{
    /// <summary>
    /// A policy: its assertions, in the order they were given and added.
    /// </summary>
    public class Policy
    {
        public Policy(PolicyAssertion[] assertions)
        {
            Assertions = new List<PolicyAssertion>(assertions);
        }

        public List<PolicyAssertion> Assertions { get; private set; }
    }

    public abstract class PolicyAssertion
    {
    }

    public class UsernameOverTransportAssertion : PolicyAssertion
    {
    }

    public class RequireActionHeaderAssertion : PolicyAssertion
    {
    }
}
