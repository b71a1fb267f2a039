/*
 * Checks SOAP username tokens against passwords held in the host's appSettings, and raises a fault
 * when no password is configured or the plain-text password differs.
 */
using System.Configuration;
using Microsoft.Web.Services3.Security.Tokens;
using Microsoft.Web.Services3.Security;

namespace CALVOVEX.Web.Services2.Security 
{
    public class CALVOVEXBaseUsernameTokenManager : UsernameTokenManager 
    {
        protected override string AuthenticateToken(UsernameToken token) 
        {
            // The expected password is the host's appSettings value "password:<user name>"; an
            // unknown user gets null.
            return ConfigurationManager.AppSettings["password:" + token.Username];
        }

        protected override void VerifyPlainTextPassword(UsernameToken token, string authenticatedPassword) 
        {
            // The comparison is ordinal and case-sensitive; a user with no configured entry
            // arrives as null and is refused without comparing.
            if (authenticatedPassword == null || token.Password != authenticatedPassword)
                throw new SecurityFault("Access Denied");
        }
    }
}
