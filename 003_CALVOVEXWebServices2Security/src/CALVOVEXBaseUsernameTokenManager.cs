using Microsoft.Web.Services3.Security.Tokens;
using Microsoft.Web.Services3.Security;

namespace CALVOVEX.Web.Services2.Security 
{
    public class CALVOVEXBaseUsernameTokenManager : UsernameTokenManager 
    {
        protected override string AuthenticateToken(UsernameToken token) 
        {
            return token.Password;
        }

        protected override void VerifyPlainTextPassword(UsernameToken token, string authenticatedPassword) 
        {
            if (token.Username != authenticatedPassword)
                throw new SecurityFault("Access Denied");
        }
    }
}
