/*
 * Database row for one issued bearer token, keyed by the token string and holding the serialized
 * ticket, its owner and its expiry. The constructor runs Clear so a new instance starts with
 * default values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using VelraTro.Model;

namespace VelraTro.Authentication.Security.DataAccess
{
    [Serializable]
    [Table("authorization_data")]
    public class AuthorizationData<TUserId> : IDataEntity<TUserId>
    {
        public AuthorizationData()
            => Clear();

        [Key]
        [Required]
        public string AccessToken { get; set; }

        /// <summary>
        /// This property is not mapped to a column. It aliases UserId so the entity fits the
        /// IDataEntity contract without storing the id twice.
        /// </summary>
        [NotMapped]
        public TUserId Id
        {
            get => UserId;
            set => UserId = value;
        }

        public TUserId UserId { get; set; }

        public byte[] AuthenticationTicket { get; set; }

        public DateTime ExpiresTime { get; set; }

        public long Expires { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Only values that IsEmpty reports as empty are replaced, and values already set are kept.
        /// Both timestamps default to local time.
        /// </summary>
        public void Clear()
        {
            if (UserId.IsEmpty())
                UserId = default(TUserId);
            if (AuthenticationTicket.IsEmpty())
                AuthenticationTicket = new byte[] { };
            if (ExpiresTime.IsEmpty())
                ExpiresTime = DateTime.Now;
            if (Expires.IsEmpty())
                Expires = default(long);
            if (CreateTime.IsEmpty())
                CreateTime = DateTime.Now;
        }
    }
}
