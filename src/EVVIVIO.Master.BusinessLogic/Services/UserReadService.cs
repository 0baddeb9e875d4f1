/*
 * Reads users through ASP.NET Identity's UserManager without keeping one. Every public method
 * hands a lambda to RunAsync, which opens a fresh DI scope, resolves the scoped user manager there
 * and disposes the scope once the awaited lambda finishes. A null id or name returns null at once
 * and never creates a scope. The lookups of roles and of the failed-access count turn an unknown
 * user id into an empty list or zero instead of an exception.
 */
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads Identity users. A singleton: each call takes the user manager of its own scope.
/// </summary>
public class UserReadService : IUserReadService
{
    private readonly IServiceScopeFactory _scopeFactory;

    public UserReadService(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public Task<MasterAppUser?> FindByIdAsync(string? userId) =>
        userId == null ? Task.FromResult<MasterAppUser?>(null) : RunAsync(users => users.FindByIdAsync(userId));

    public Task<MasterAppUser?> FindByNameAsync(string? userName) =>
        userName == null ? Task.FromResult<MasterAppUser?>(null) : RunAsync(users => users.FindByNameAsync(userName));

    public Task<MasterAppUser?> GetUserAsync(ClaimsPrincipal principal) => RunAsync(users => users.GetUserAsync(principal));

    /// <summary>
    /// AsNoTracking keeps the loaded users out of the change tracker of a context that is disposed
    /// as soon as RunAsync returns.
    /// </summary>
    public Task<List<MasterAppUser>> GetAllAsync() => RunAsync(users => users.Users.AsNoTracking().ToListAsync());

    public Task<List<MasterAppUser>> GetUsersInRoleAsync(string roleName) =>
        RunAsync(async users => (await users.GetUsersInRoleAsync(roleName)).ToList());

    public Task<List<string>> GetRolesAsync(string userId) => RunAsync(async users =>
    {
        var user = await users.FindByIdAsync(userId);
        return user == null ? [] : (await users.GetRolesAsync(user)).ToList();
    });

    public Task<int> GetAccessFailedCountAsync(string userId) => RunAsync(async users =>
    {
        var user = await users.FindByIdAsync(userId);
        return user == null ? 0 : await users.GetAccessFailedCountAsync(user);
    });

    private async Task<T> RunAsync<T>(Func<UserManager<MasterAppUser>, Task<T>> action)
    {
        // Awaiting inside the using keeps the scope and its user manager alive until the action's
        // task completes; returning the task unawaited would dispose them while the call is still
        // running.
        using var scope = _scopeFactory.CreateScope();
        return await action(scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>());
    }
}
