using System;
using CALVOVEX.Web.Services2.Design;
using CALVOVEX.Web.Services2.Security;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;

namespace WseExample
{
    /// <summary>
    /// Does WSE's part for the two plug-ins: hands the token manager a username token, then lists
    /// the base policy's assertions.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: WseExample <username> <password>");
                return;
            }

            try
            {
                new CALVOVEXBaseUsernameTokenManager().VerifyToken(new UsernameToken(args[0], args[1]));
                Console.WriteLine("Token of " + args[0] + " accepted");
            }
            catch (SecurityFault fault)
            {
                Console.WriteLine("Token of " + args[0] + " refused: " + fault.Message);
            }

            foreach (PolicyAssertion assertion in new CALVOVEXBasePolicy().Assertions)
                Console.WriteLine("Policy assertion: " + assertion.GetType().Name);
        }
    }
}
