/*
 * Store turns a ticket into AuthenticationTicketData, with the ticket serialized to bytes and its
 * times in local time, and passes it to the derived Store. Retrieve deserializes whatever bytes
 * the derived GetBytes returns. Any expiry check belongs in GetBytes, since nothing here reads
 * ExpiresTime.
 */
using System;
using System.Security.Claims;
using VelraTro.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authentication;

namespace VelraTro.Authentication.Security
{
    /// <summary>
    /// Serializes tickets and leaves their keeping to the derived class.
    /// </summary>
    public abstract class SecurityTokenHandlerBase<TUserId> : ISecurityToken
    {
        private readonly IDataSerializer<AuthenticationTicket> _serializer;

        protected SecurityTokenHandlerBase(IDataSerializer<AuthenticationTicket> serializer)
            => _serializer = serializer;

        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// The user id comes from the NameIdentifier claim, the times from IssuedUtc and ExpiresUtc.
        /// </summary>
        public void Store(string accessToken, AuthenticationTicket ticket)
            => Store(accessToken, new AuthenticationTicketData<TUserId>
            {
                Id = (TUserId)Convert.ChangeType(ticket.Principal.FindFirstValue(ClaimTypes.NameIdentifier), typeof(TUserId)),
                AuthenticationTicket = _serializer.Serialize(ticket),
                IssuedTime = ticket.Properties.IssuedUtc.Value.LocalDateTime,
                ExpiresTime = ticket.Properties.ExpiresUtc.Value.LocalDateTime
            });

        public AuthenticationTicket Retrieve(string accessToken)
        {
            var bytes = GetBytes(accessToken);
            // A null from GetBytes is passed on as a null ticket, which BearerHandler reports as a
            // failed token.
            return bytes == null ? null : _serializer.Deserialize(bytes);
        }

        /// <summary>
        /// The explicit implementation keeps Remove off the public class surface while derived
        /// classes override the protected one.
        /// </summary>
        void ISecurityToken.Remove(string accessToken)
            => Remove(accessToken);

        protected abstract void Remove(string accessToken);

        protected abstract byte[] GetBytes(string accessToken);

        /// <summary>
        /// Store throws before reaching this when the NameIdentifier claim is missing or won't
        /// convert, for example "abc" for int, or when either time is unset.
        /// </summary>
        protected abstract void Store(string accessToken, AuthenticationTicketData<TUserId> authenticationTicket);
    }
}
