/*
 * Stores and looks up bearer authentication tickets in the authorization_data table through an
 * IDBHelper. Every lookup, including the one Store makes before choosing between update and
 * insert, first deletes all rows whose ExpiresTime has passed and then reads the row by token. The
 * helper comes from the IDataAccessContext when its database attribute matches the type recorded
 * by AddDataAccessBearer. Otherwise the injected factory builds one for that type.
 */
using System;
using System.Reflection;
using System.Text;
using VelraTro.DataAccess;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace VelraTro.Authentication.Security.DataAccess
{
    public class SecurityTokenHandler<TUserId> : SecurityTokenHandlerBase<TUserId>
    {
        /// <summary>
        /// Builds a helper for a given database type. It is used when the context has no helper or
        /// its helper targets another database.
        /// </summary>
        protected readonly Func<DatabaseType?, IDBHelper> _factory;

        public SecurityTokenHandler(Func<DatabaseType?, IDBHelper> factory, IDataSerializer<AuthenticationTicket> serializer)
            : base(serializer)
        {
            _factory = factory;
        }

        protected override void Remove(string accessToken)
        {
            // Blank tokens are skipped, so no delete is issued for them.
            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                DBHelper.Delete<AuthorizationData<TUserId>>(accessToken);
            }
        }

        protected override byte[] GetBytes(string accessToken)
        {
            var entity = Get(DBHelper, accessToken);
            // An expired row yields null even if the purge in Get failed, because the expiry is
            // checked again here.
            if (entity != null && entity.ExpiresTime > DateTime.Now)
                return entity.AuthenticationTicket;
            return null;
        }

        protected override void Store(string accessToken, AuthenticationTicketData<TUserId> authenticationTicket)
        {
            // One helper is fetched and reused so that the lookup and the write go to the same
            // database.
            var helper = DBHelper;
            var entity = Get(helper, accessToken);
            if (entity != null)
            {
                entity.AccessToken = accessToken;
                entity.UserId = authenticationTicket.Id;
                entity.AuthenticationTicket = authenticationTicket.AuthenticationTicket;
                entity.ExpiresTime = authenticationTicket.ExpiresTime;
                entity.CreateTime = authenticationTicket.IssuedTime;
                // This is the lifetime in seconds. For example, a ticket issued at 10:00 and
                // expiring at 12:00 gives 7200.
                entity.Expires = (authenticationTicket.ExpiresTime - authenticationTicket.IssuedTime).TotalSeconds.ToLong();
                helper.Update(entity);
            }
            else
            {
                entity = new AuthorizationData<TUserId>
                {
                    AccessToken = accessToken,
                    UserId = authenticationTicket.Id,
                    AuthenticationTicket = authenticationTicket.AuthenticationTicket,
                    ExpiresTime = authenticationTicket.ExpiresTime,
                    CreateTime = authenticationTicket.IssuedTime,
                    Expires = (authenticationTicket.ExpiresTime - authenticationTicket.IssuedTime).TotalSeconds.ToLong()
                };
                helper.Insert<TUserId, AuthorizationData<TUserId>>(entity);
            }
        }

        private AuthorizationData<TUserId> Get(IDBHelper helper, string accessToken)
        {
            try
            {
                var sql = new StringBuilder();
                // Purges expired tokens from the whole table on every lookup. The comparison uses
                // local time, like the rest of this class.
                sql.AppendFormat("DELETE FROM {0} WHERE ", helper.GetTableName<AuthorizationData<TUserId>>());
                sql.Append("ExpiresTime<=@Now;");
                helper.Execute(sql.ToString(), new { Now = DateTime.Now });
            }
            catch (Exception e)
            {
                var factory = ServiceProvider.GetService<ILoggerFactory>();
                factory?.CreateLogger<SecurityTokenHandler<TUserId>>().LogError(e, e.Message);
            }

            return helper.Get<string, AuthorizationData<TUserId>, AuthorizationData<TUserId>>(accessToken);

        }

        private IDBHelper DBHelper
        {
            get
            {
                var context = ServiceProvider.GetService<IDataAccessContext>();
                if (context != null && context.DB != null)
                {
                    var helper = context.DB;
                    var attr = helper.GetType().GetCustomAttribute<DatabaseAttribute>(true);
                    // With inherit set to true, GetCustomAttribute also searches base classes, so
                    // a helper subclass counts as its base's database type.
                    if (attr.Type == DataAccessBearerExtensions.CurrentUseDatabaseType)
                        return helper;
                }

                return _factory(DataAccessBearerExtensions.CurrentUseDatabaseType);
            }
        }
    }
}
