/*
 * Runs after each named BearerOptions is configured. It fills a missing SecurityToken from the
 * container and gives the token store a service provider when it has none.
 */
using System;
using VelraTro.IdentityModel.Tokens;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace VelraTro.Authentication.Security
{
    public class BearerPostConfigureOptions : IPostConfigureOptions<BearerOptions>
    {
        private readonly IServiceProvider _serviceProvider;

        public BearerPostConfigureOptions(IServiceProvider serviceProvider)
            => _serviceProvider = serviceProvider;

        public void PostConfigure(string name, BearerOptions options)
        {
            // GetRequiredService throws when no ISecurityToken is registered.
            options.SecurityToken ??= _serviceProvider.GetRequiredService<ISecurityToken>();
            options.SecurityToken.ServiceProvider ??= _serviceProvider;
        }
    }
}
