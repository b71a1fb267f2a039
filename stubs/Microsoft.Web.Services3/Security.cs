// Stand-in for WSE 3.0 (Microsoft.Web.Services3), which no registry serves: only what this code base uses.
using System;

namespace Microsoft.Web.Services3.Security
{
    /// <summary>
    /// The fault raised when a message's security does not pass.
    /// </summary>
    public class SecurityFault : Exception
    {
        public SecurityFault(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.Web.Services3.Security.Tokens
{
    public class UsernameToken
    {
        public UsernameToken(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; private set; }

        public string Password { get; private set; }
    }

    /// <summary>
    /// Checks the username tokens of incoming messages.
    /// </summary>
    public abstract class UsernameTokenManager
    {
        /// <summary>
        /// The call by which the security filter hands the manager an incoming token: the password
        /// that AuthenticateToken returns is checked by VerifyPlainTextPassword, which throws to refuse.
        /// </summary>
        public void VerifyToken(UsernameToken token)
        {
            VerifyPlainTextPassword(token, AuthenticateToken(token));
        }

        protected abstract string AuthenticateToken(UsernameToken token);

        protected abstract void VerifyPlainTextPassword(UsernameToken token, string authenticatedPassword);
    }
}
