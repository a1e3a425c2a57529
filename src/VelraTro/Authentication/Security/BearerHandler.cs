/*
 * Authenticates each request by taking the token after "Bearer " in the Authorization header and
 * looking up its ticket in Options.SecurityToken. Sign-in mints a random token, stores the ticket
 * under it and answers with a JSON body holding the token and its lifetime in seconds. Sign-out
 * removes the presented token, so later lookups fail. All three paths share the one store that
 * BearerPostConfigureOptions fills in.
 */
using System;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace VelraTro.Authentication.Security
{
    /// <summary>
    /// Reads, issues and revokes opaque access tokens through Options.SecurityToken.
    /// </summary>
    public class BearerHandler : SignInAuthenticationHandler<BearerOptions>
    {
        public BearerHandler(IOptionsMonitor<BearerOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : base(options, logger, encoder)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var accessToken = GetAccessToken();
            // Without a bearer header the result is NoResult, not Fail, so the request stays
            // anonymous and the authorization step, not this handler, turns it away.
            if (accessToken == null)
                return Task.FromResult(AuthenticateResult.NoResult());
            var ticket = Options.SecurityToken.Retrieve(accessToken);
            return Task.FromResult(ticket == null ? AuthenticateResult.Fail("Unknown or expired token.") : AuthenticateResult.Success(ticket));
        }

        protected override Task HandleSignInAsync(ClaimsPrincipal user, AuthenticationProperties properties)
        {
            properties ??= new AuthenticationProperties();
            properties.IssuedUtc ??= TimeProvider.GetUtcNow();
            // Times set by the caller win; otherwise expiry is issue time plus ExpireTimeSpan, so
            // the 30-minute default gives an expires_in of 1800.
            properties.ExpiresUtc ??= properties.IssuedUtc + Options.ExpireTimeSpan;
            // 32 random bytes become a 64-character uppercase hex token.
            var accessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            Options.SecurityToken.Store(accessToken, new AuthenticationTicket(user, properties, Scheme.Name));
            return Response.WriteAsJsonAsync(new
            {
                access_token = accessToken,
                token_type = "Bearer",
                expires_in = (properties.ExpiresUtc - properties.IssuedUtc).Value.TotalSeconds.ToLong()
            });
        }

        protected override Task HandleSignOutAsync(AuthenticationProperties properties)
        {
            Options.SecurityToken.Remove(GetAccessToken());
            return Task.CompletedTask;
        }

        private string GetAccessToken()
        {
            string authorization = Request.Headers.Authorization;
            return authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(7).Trim() : null;
        }
    }
}
