/*
 * Tests access-group visibility and forced password changes using real user rows in the shared
 * database. CreateUserAsync makes sure the schema exists and creates a uniquely named user through
 * UserWriteService. SignedIn builds a ClaimsPrincipal under the Identity application scheme from
 * stored claims plus the user's id and name. The first test links the user to one access group
 * through a user group and checks which hosts a query run as that MasterUser returns. The second
 * runs PasswordChangeRequiredMiddleware before and after a password change.
 */
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.UserAuth;
using EVVIVIO.Master.BusinessLogic.Cache;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Master.Middlewares;
using Master.UserAuth;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FeatureManagement;

namespace Master.Tests.Services;

[Collection("Database")]
public class UsersTests(DatabaseFixture fixture)
{
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    /// <summary>
    /// A new ClaimService is built on every access, from the fixture's scope factory and
    /// configuration.
    /// </summary>
    private ClaimService Claims => new(fixture.Services.GetRequiredService<IServiceScopeFactory>(), fixture.Services.GetRequiredService<IConfiguration>());

    private async Task<MasterAppUser> CreateUserAsync(string name, bool passwordChangeRequired = false)
    {
        await using (var context = fixture.CreateContext())
        {
            // EnsureCreatedAsync creates the schema when the database is missing and does nothing
            // when it already exists.
            await context.Database.EnsureCreatedAsync();
        }

        // The "N" format gives 32 hex digits without hyphens. The suffix keeps names unique across
        // tests and runs, since this code never deletes users.
        var user = new MasterAppUser { UserName = $"{name}-{Guid.NewGuid():N}" };
        var writer = new UserWriteService(fixture.Services.GetRequiredService<IServiceScopeFactory>(), Claims);
        // The password chosen here is the current password that the password change test passes
        // later.
        Assert.True((await writer.CreateAsync(user, "Secret123!", passwordChangeRequired)).Succeeded);
        return user;
    }

    /// <summary>
    /// NameIdentifier and Name are appended after the stored claims and take user.Id, which
    /// CreateAsync has filled in by then.
    /// </summary>
    private static ClaimsPrincipal SignedIn(MasterAppUser user, IEnumerable<Claim> storedClaims) =>
        new(new ClaimsIdentity(storedClaims.Append(new Claim(ClaimTypes.NameIdentifier, user.Id)).Append(new Claim(ClaimTypes.Name, user.UserName!)),
            IdentityConstants.ApplicationScheme));

    [Fact]
    public async Task RecordsOfAnAccessGroupOutsideTheUsersUserGroupsAreHidden()
    {
        var user = await CreateUserAsync("member");
        var mine = new AccessGroup { Name = "mine" };
        var other = new AccessGroup { Name = "other" };
        var tag = Guid.NewGuid().ToString("N");
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(new UserGroup
            {
                Name = "team", UserGroupUsers = [new UserGroupUser { UserId = Guid.Parse(user.Id) }],
                AccessGroupToUserGroups = [new AccessGroupToUserGroup { AccessGroup = mine }],
            });
            db.Insert(new Host { Name = $"{tag}-mine", AccessGroup = mine });
            db.Insert(new Host { Name = $"{tag}-other", AccessGroup = other });
            // This host has no access group; the assertion expects it to stay visible to the
            // member.
            db.Insert(new Host { Name = $"{tag}-open" });
            await db.CommitAsync();
        });

        // A separate provider exists only to get an IFeatureManager that reads the fixture's
        // configuration.
        var features = new ServiceCollection().AddSingleton(fixture.Services.GetRequiredService<IConfiguration>())
            .AddFeatureManagement().Services.BuildServiceProvider().GetRequiredService<IFeatureManager>();
        // A fresh memory cache means no user data cached by other tests can affect this user's
        // groups.
        var cache = new MasterUserCacheService(new MemoryCacheService<MasterUserCache>(new MemoryCache(new MemoryCacheOptions())), Factory);
        var masterUser = new MasterUser(SignedIn(user, []), new UserReadService(fixture.Services.GetRequiredService<IServiceScopeFactory>()),
            Factory, cache, null, Claims, features);

        // Passing user: makes the factory query as this MasterUser; the tag prefix restricts the
        // result to this test's hosts.
        var visible = await Factory.QueryAsync<Host, List<string>>(q => q.Where(h => h.Name.StartsWith(tag)).Select(h => h.Name).ToListAsync(),
            user: masterUser);

        // Order sorts the names, so the check does not depend on the order rows come back in:
        // "mine" and "open" are visible, "other" is not.
        Assert.Equal([$"{tag}-mine", $"{tag}-open"], visible.Order());
        Assert.False(await masterUser.CheckAccessGroupAsync(other.Id));
    }

    [Fact]
    public async Task ARequiredPasswordChangeHoldsTheUserUntilThePasswordIsChanged()
    {
        var user = await CreateUserAsync("forced", passwordChangeRequired: true);
        // The next delegate does nothing, so any Location header comes from the middleware alone.
        var middleware = new PasswordChangeRequiredMiddleware(_ => Task.CompletedTask, new SecurityConfiguration { PasswordExpirationDays = 90 });

        async Task<string?> RedirectAsync()
        {
            // Claims are reloaded on each call, so the principal reflects what is stored after the
            // password change.
            var context = new DefaultHttpContext { User = SignedIn(user, await Claims.GetClaimsAsync(user.Id)) };
            context.Request.Path = "/Agents";
            await middleware.InvokeAsync(context, Claims);
            // The header stays null when the middleware lets the request through.
            return context.Response.Headers.Location;
        }

        Assert.Equal("/Identity/Account/SetNewPassword", await RedirectAsync());

        var writer = new UserWriteService(fixture.Services.GetRequiredService<IServiceScopeFactory>(), Claims);
        // Passing changePasswordRequired false clears the stored requirement, so the same request
        // is no longer redirected.
        Assert.True((await writer.ChangePasswordAsync(user.Id, "Secret123!", "Secret456!", changePasswordRequired: false)).Succeeded);

        Assert.Null(await RedirectAsync());
    }
}
