using System;

namespace VelraTro.Authentication.Security
{
    /// <summary>
    /// A serialized ticket with its user id and its times, in local time.
    /// </summary>
    public class AuthenticationTicketData<TUserId>
    {
        public TUserId Id { get; set; }

        public byte[] AuthenticationTicket { get; set; }

        public DateTime IssuedTime { get; set; }

        public DateTime ExpiresTime { get; set; }
    }
}
