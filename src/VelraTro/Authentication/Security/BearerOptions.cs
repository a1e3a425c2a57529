using System;
using VelraTro.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authentication;

namespace VelraTro.Authentication.Security
{
    public class BearerOptions : AuthenticationSchemeOptions
    {
        /// <summary>
        /// Left null, the registered ISecurityToken is used.
        /// </summary>
        public ISecurityToken SecurityToken { get; set; }

        /// <summary>
        /// The lifetime of a ticket whose sign-in sets no ExpiresUtc.
        /// </summary>
        public TimeSpan ExpireTimeSpan { get; set; } = TimeSpan.FromMinutes(30);
    }
}
