using System;
using Microsoft.AspNetCore.Authentication;

namespace VelraTro.IdentityModel.Tokens
{
    /// <summary>
    /// Keeps authentication tickets under their access tokens.
    /// </summary>
    public interface ISecurityToken
    {
        IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Storing under a token already in use replaces that session's ticket.
        /// </summary>
        void Store(string accessToken, AuthenticationTicket ticket);

        /// <summary>
        /// Returns null for an unknown or expired token.
        /// </summary>
        AuthenticationTicket Retrieve(string accessToken);

        void Remove(string accessToken);
    }
}
