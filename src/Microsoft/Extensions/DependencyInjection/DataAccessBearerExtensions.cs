/*
 * Registers a bearer authentication scheme whose tickets are kept in a database. The shorter
 * overloads fill in the scheme name "Bearer", no display name and an empty options callback, then
 * hand off to the full overload. The full overload records the chosen database type, registers the
 * ticket serializer, token store and options post-configurer, and adds the scheme with
 * BearerHandler.
 */
using System;
using VelraTro.Authentication.Security;
using VelraTro.DataAccess;
using VelraTro.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DataAccessBearerExtensions
    {
        public static AuthenticationBuilder AddDataAccessBearer<TUserId>(this AuthenticationBuilder builder, DatabaseType databaseType)
            => builder.AddDataAccessBearer<TUserId>("Bearer", databaseType, _ => { });

        public static AuthenticationBuilder AddDataAccessBearer<TUserId>(this AuthenticationBuilder builder, DatabaseType databaseType, Action<BearerOptions> configureOptions)
            => builder.AddDataAccessBearer<TUserId>("Bearer", databaseType, configureOptions);

        public static AuthenticationBuilder AddDataAccessBearer<TUserId>(this AuthenticationBuilder builder, string authenticationScheme, DatabaseType databaseType, Action<BearerOptions> configureOptions)
            => builder.AddDataAccessBearer<TUserId>(authenticationScheme, databaseType, null, configureOptions);

        public static AuthenticationBuilder AddDataAccessBearer<TUserId>(this AuthenticationBuilder builder, string authenticationScheme, DatabaseType databaseType, string displayName, Action<BearerOptions> configureOptions)
        {
            // This is a process-wide static that each call overwrites. With several schemes, the
            // last registered database type applies to every token handler.
            DataAccessBearerExtensions.CurrentUseDatabaseType = databaseType;

            // TryAdd leaves any serializer or token store registered earlier in place, so an
            // application can supply its own before calling this.
            builder.Services.TryAddSingleton<IDataSerializer<AuthenticationTicket>, TicketSerializer>();
            builder.Services.TryAddSingleton<ISecurityToken, VelraTro.Authentication.Security.DataAccess.SecurityTokenHandler<TUserId>>();
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IPostConfigureOptions<BearerOptions>, BearerPostConfigureOptions>());
            return builder.AddScheme<BearerOptions, BearerHandler>(authenticationScheme, displayName, configureOptions);
        }

        internal static DatabaseType CurrentUseDatabaseType = DatabaseType.SqlServer;
    }
}
