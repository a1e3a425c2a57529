/*
 * Hosts a small web API that signs users in with opaque bearer tokens kept in a database. /login
 * issues a token for the id and name given in the query string, /me echoes the caller's name and
 * id, and /logout revokes the token the caller presents.
 */
using System;
using System.Security.Claims;
using VelraTro.DataAccess;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
var connectionString = builder.Configuration["ConnectionString"];
// The factory picks MySqlHelper for MySql and SqlServerHelper for any other value, null included,
// and both use the one configured connection string.
builder.Services.AddSingleton<Func<DatabaseType?, IDBHelper>>(type => type == DatabaseType.MySql ? new MySqlHelper(connectionString) : new SqlServerHelper(connectionString));
builder.Services.AddAuthentication("Bearer").AddDataAccessBearer<int>(DatabaseType.MySql);
builder.Services.AddAuthorization();

var app = builder.Build();
app.MapPost("/login", (HttpContext context, int id, string name) => context.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(
    new[] { new Claim(ClaimTypes.NameIdentifier, id.ToString()), new Claim(ClaimTypes.Name, name) }, "Bearer"))));
app.MapGet("/me", (ClaimsPrincipal user) => $"{user.Identity.Name} {user.FindFirstValue(ClaimTypes.NameIdentifier)}").RequireAuthorization();
app.MapPost("/logout", (HttpContext context) => context.SignOutAsync()).RequireAuthorization();
app.Run();
