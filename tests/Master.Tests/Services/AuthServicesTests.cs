/*
 * Wires the authentication manager by hand over the shared database. Its lockout manager locks a
 * user after two failed passwords for 30 minutes, and a faked Quartz service records the argument
 * of the unlock call instead of scheduling it. The test signs in twice with a wrong password and
 * finds the user locked even with the right one. It then runs the unblock service with the
 * recorded argument and signs in as the same user.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.UserAuth;
using EVVIVIO.Master.UserAuthentication.Core;
using Master.Common;
using Master.Tests.Api;
using Master.UserAuthentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Services;

[Collection("Database")]
public class AuthServicesTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task FailedPasswordsLockTheUserUntilTheUnblockJobsServiceUnlocksIt()
    {
        await using (var context = fixture.CreateContext())
        {
            await context.Database.EnsureCreatedAsync();
        }

        var scopes = fixture.Services.GetRequiredService<IServiceScopeFactory>();
        var factory = fixture.Services.GetRequiredService<IMasterDatabaseFactory>();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["EncryptionKey"] = "test" }).Build();
        var reader = new UserReadService(scopes);
        var writer = new UserWriteService(scopes, new ClaimService(scopes, configuration));
        var history = new AdminHistoryListService(factory);
        var user = new MasterAppUser { UserName = $"locked-{Guid.NewGuid():N}" };
        Assert.True((await writer.CreateAsync(user, "Secret123!", false)).Succeeded);

        // Stays null unless the lockout schedules the unlock; UnlockUser then receives the third
        // argument of that call.
        string scheduledFor = null;
        var quartz = Fake<IQuartzService>.With(new()
        {
            ["FireAndForgetWithStartTimeAsync"] = args => { scheduledFor = (string)args[2]; return Task.CompletedTask; },
        });
        var security = new SecurityConfiguration { MaxFailedLoginAttempts = 2, UserLockoutMinutes = 30 };
        var lockOut = new LockOutManager(reader, writer, security, new DateTimeProvider(), quartz, history);
        using var scope = scopes.CreateScope();
        var strategy = new PasswordAuthenticationStrategy(security);
        var manager = new AuthenticationManager(scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>(), lockOut, reader, writer, factory,
            new LdapProvider(new ActiveDirectorySettingsService(factory, new SecretCipher(configuration)), new MemoryCache(new MemoryCacheOptions())), strategy);
        Task<AuthenticationResult> SignIn(string password) =>
            manager.TryAuthenticateAsync(strategy, new AuthenticationContext(user.UserName, password, false, null, null));

        // The first failure uses one of the two allowed attempts, and the second reaches
        // MaxFailedLoginAttempts and locks the user.
        Assert.Equal(AuthenticationState.Failed, (await SignIn("wrong")).State);
        Assert.Equal(AuthenticationState.Lockout, (await SignIn("wrong")).State);
        // While the user is locked, even the correct password is refused.
        Assert.Equal(AuthenticationState.Lockout, (await SignIn("Secret123!")).State);

        await new UserUnblockService(reader, writer, history).UnlockUser(scheduledFor);

        var result = await SignIn("Secret123!");
        Assert.Equal(AuthenticationState.Authenticated, result.State);
        Assert.Equal(user.Id, result.CurrentUser.Id);
    }
}
