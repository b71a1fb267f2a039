/*
 * Builds a WSE 3 policy with two assertions: username credentials over transport, then a required
 * action header.
 */
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Design;

namespace CALVOVEX.Web.Services2.Design
{
    public class CALVOVEXBasePolicy : Policy
    {
        /// <summary>
        /// The empty array means only the Add calls below supply assertions.
        /// </summary>
        public CALVOVEXBasePolicy() : base(new PolicyAssertion[0])
        {
            // UsernameOverTransportAssertion

            Assertions.Add(new UsernameOverTransportAssertion());


            // RequireActionHeaderAssertion

            Assertions.Add(new RequireActionHeaderAssertion());
        }

    }
}
