/*
 * Holds two unrelated checks. The first is that the in-memory named lock provider blocks a second
 * holder of the same name while leaving other names free. The second is that the token service
 * turns an authorization code or a refresh token into tokens only once, and refuses a revoked
 * refresh token.
 */
using System.Text;
using EVVIVIO.Master.BusinessLogic.Auth;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.MasterLockLib.InMemory.SemaphoreSlim;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Master.Common;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Master.Tests.Startup;

public class LockProviderTests
{
    [Fact]
    public async Task A_named_lock_waits_until_its_holder_releases_it()
    {
        var provider = new SemaphoreSlimLockProvider();
        // Lock returns a disposable that holds the named lock until it is disposed.
        var held = provider.CreateLock("agents").Lock();

        // Lock blocks its caller, so the second attempt runs on the thread pool and the test can
        // watch it wait.
        var second = Task.Run(() => provider.CreateLock("agents").Lock());
        // Still waiting after 200 ms shows that "agents" is held.
        Assert.False(second.Wait(200));
        // A different name is granted at once even while "agents" is held; otherwise this block
        // would hang.
        using (provider.CreateLock("other").Lock())
        {
        }

        // Releasing the first holder lets the waiting task acquire the lock, which is then
        // released too.
        held.Dispose();
        (await second).Dispose();
    }
}

[Collection("Database")]
public class TokenServiceTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task Codes_and_refresh_tokens_are_single_use_and_revocable()
    {
        using var scope = fixture.Services.CreateScope();
        var userManager = scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>();
        await using (var context = fixture.CreateContext())
        {
            // Makes sure the identity tables exist before UserManager creates the user.
            await context.Database.EnsureCreatedAsync();
        }
        var user = new MasterAppUser { UserName = "token-user-" + Guid.NewGuid().ToString("N") };
        Assert.True((await userManager.CreateAsync(user)).Succeeded);

        // An in-process distributed cache holds the codes and refresh tokens for the service.
        var cache = new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()));
        var service = new TokenService(cache, userManager, new SymmetricSecurityKey(Encoding.UTF8.GetBytes(new string('k', 32))),
            new SecurityConfiguration { ExpirationTimeMinutes = 10 }, new DateTimeProvider(),
            new UserReadService(fixture.Services.GetRequiredService<IServiceScopeFactory>()),
            new ClaimService(fixture.Services.GetRequiredService<IServiceScopeFactory>(), null));
        // Issues code1 where the service looks for it: under the code prefix, mapped to the user
        // id.
        await cache.SetStringAsync(TokenService.AuthorizationCodeKeyPrefix + "code1", user.Id);

        var first = await service.ExchangeAuthorizationCodeAsync("code1", default);
        Assert.True(first.IsSuccess);
        // The first exchange consumes the code, so a second exchange fails with invalid_grant.
        Assert.Equal("invalid_grant", (await service.ExchangeAuthorizationCodeAsync("code1", default)).ErrorCode);

        var refresh = first.Data!.RefreshToken;
        // Refreshing rotates the token: the old refresh token is refused from then on and a new
        // one is returned.
        var second = await service.RefreshTokensAsync(refresh, default);
        Assert.True(second.IsSuccess);
        Assert.Equal("revoked_token", (await service.RefreshTokensAsync(refresh, default)).ErrorCode);

        var newRefresh = second.Data!.RefreshToken;
        // A refresh token revoked by hand is refused in the same way.
        await service.RevokeRefreshTokenAsync(newRefresh, "test", default);
        Assert.Equal("revoked_token", (await service.RefreshTokensAsync(newRefresh, default)).ErrorCode);
    }
}
