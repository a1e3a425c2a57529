/*
 * Integration tests that run the example app against a real MySQL database named by the
 * ConnectionString variable. They cover sign-in through sign-out over HTTP, direct store
 * replacement and expiry purging, and which helper a registered IDataAccessContext leads to. Rows
 * are read back through _db as AuthorizationData<int>, keyed by access token.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using VelraTro.Authentication.Security;
using VelraTro.Authentication.Security.DataAccess;
using VelraTro.DataAccess;
using VelraTro.IdentityModel.Tokens;

/// <summary>
/// A record that satisfies IDataAccessContext, so a test can swap the helper for each host.
/// </summary>
public record Context(IDBHelper DB) : IDataAccessContext;

public class BearerTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly WebApplicationFactory<Program> _factory;
    private readonly MySqlHelper _db = new(Environment.GetEnvironmentVariable("ConnectionString"));

    public BearerTests(WebApplicationFactory<Program> factory)
        => _factory = factory;

    private static ISecurityToken Store(WebApplicationFactory<Program> factory)
        => factory.Services.GetRequiredService<IOptionsMonitor<BearerOptions>>().Get("Bearer").SecurityToken;

    private static AuthenticationTicket Ticket(string name, TimeSpan expiresIn)
        => new(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, "5"), new Claim(ClaimTypes.Name, name) }, "Bearer")),
            new AuthenticationProperties { IssuedUtc = DateTimeOffset.UtcNow, ExpiresUtc = DateTimeOffset.UtcNow + expiresIn }, "Bearer");

    private AuthorizationData<int> Row(string accessToken)
        => _db.Get<string, AuthorizationData<int>, AuthorizationData<int>>(accessToken);

    [Fact]
    public async Task SignInAuthenticateSignOut()
    {
        var client = _factory.CreateClient();
        var login = await (await client.PostAsync("/login?id=7&name=alice", null)).Content.ReadFromJsonAsync<Dictionary<string, object>>();
        var accessToken = login["access_token"].ToString();
        // 1800 seconds is the default 30-minute ExpireTimeSpan, since login sets no ExpiresUtc.
        Assert.Equal("1800", login["expires_in"].ToString());
        var row = Row(accessToken);
        Assert.Equal(7, row.UserId);
        Assert.Equal(1800, row.Expires);
        Assert.NotEmpty(row.AuthenticationTicket);

        // Without a header the handler gives NoResult and authorization answers 401; a made-up
        // token fails the lookup and also gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/me")).StatusCode);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "made-up");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/me")).StatusCode);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        Assert.Equal("alice 7", await client.GetStringAsync("/me"));

        (await client.PostAsync("/logout", null)).EnsureSuccessStatusCode();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/me")).StatusCode);
        // Sign-out must delete the row, not just stop it from authenticating.
        Assert.Null(Row(accessToken));
    }

    [Fact]
    public void StoreReplacesAndExpiredIsPurged()
    {
        var store = Store(_factory);
        var accessToken = Guid.NewGuid().ToString();
        store.Store(accessToken, Ticket("first", TimeSpan.FromMinutes(5)));
        // The second store under the same token must replace the first, so both the name and the
        // 600-second lifetime come from it.
        store.Store(accessToken, Ticket("second", TimeSpan.FromMinutes(10)));
        Assert.Equal("second", store.Retrieve(accessToken).Principal.Identity.Name);
        Assert.Equal(600, Row(accessToken).Expires);

        // A ticket that expired a minute ago must retrieve as null, and no row may be left behind.
        store.Store("expired", Ticket("old", TimeSpan.FromMinutes(-1)));
        Assert.Null(store.Retrieve("expired"));
        Assert.Null(Row("expired"));
    }

    [Fact]
    public void DatabaseChoiceFollowsAttribute()
    {
        // This string can't connect, so any store that used the context's helper would throw.
        var unreachable = "Server=127.0.0.1;Database=security;User ID=nobody;Password=wrong";
        var mySql = _factory.WithWebHostBuilder(b => b.ConfigureServices(s => s.AddSingleton<IDataAccessContext>(new Context(new MySqlHelper(unreachable)))));
        Assert.ThrowsAny<Exception>(() => Store(mySql).Store("context", Ticket("bob", TimeSpan.FromMinutes(5))));

        // The test expects the MySql-configured store to ignore a SqlServer context, so the write
        // reaches the ConnectionString database, where _db finds it.
        var sqlServer = _factory.WithWebHostBuilder(b => b.ConfigureServices(s => s.AddSingleton<IDataAccessContext>(new Context(new SqlServerHelper(unreachable)))));
        Store(sqlServer).Store("factory", Ticket("bob", TimeSpan.FromMinutes(5)));
        Assert.NotNull(Row("factory"));
    }
}
