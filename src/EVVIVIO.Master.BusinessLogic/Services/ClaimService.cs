/*
 * Reads and writes Identity user claims and logins, and parses the password and session claims
 * that the sign-in cookie carries. Every database operation runs in its own DI scope, created by
 * WithUserAsync or FindDefaultAdminAsync, so each UserManager and its context live only for that
 * call. Lookups of an unknown user return empty lists, and writes return a UserNotFound failure
 * instead of throwing. The default administrator is found by the login name set in configuration.
 */
using System.Globalization;
using System.Security.Claims;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// The claims stored for users (Identity user claims). They are copied into the sign-in cookie, so
/// the claims of the signed-in principal are those stored when the user last signed in.
/// </summary>
public class ClaimService : IClaimService
{
    public const string PasswordChangeRequiredClaimType = "PasswordChangeRequired";
    public const string LastPasswordChangeDateClaimType = "LastPasswordChangeDate";

    /// <summary>
    /// The session written at sign-in; a principal whose value differs from the stored one belongs
    /// to an older session.
    /// </summary>
    public const string SessionIdClaimType = "LastSessionId";

    /// <summary>
    /// Each operation creates its own scope from this factory to get a UserManager.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IConfiguration _configuration;

    public ClaimService(IServiceScopeFactory scopeFactory, IConfiguration configuration)
    {
        _scopeFactory = scopeFactory;
        _configuration = configuration;
    }

    public Task<IList<Claim>> GetClaimsAsync(string userId) =>
        WithUserAsync<IList<Claim>>(userId, (users, user) => user == null ? Task.FromResult<IList<Claim>>([]) : users.GetClaimsAsync(user));

    public Task<IdentityResult> AddClaimAsync(string userId, Claim claim) =>
        WithUserAsync(userId, (users, user) => user == null ? Task.FromResult(UserNotFound(userId)) : users.AddClaimAsync(user, claim));

    /// <summary>
    /// Keeps exactly one claim of the type, holding the new value. With no claim of the type it
    /// adds one; with one it replaces it; with several it removes all but the first and then
    /// replaces the first. A failed removal is returned without the replace step.
    /// </summary>
    public async Task UpdateClaimAsync(string userId, string claimType, string value)
    {
        var result = await WithUserAsync(userId, async (users, user) =>
        {
            if (user == null)
            {
                return UserNotFound(userId);
            }

            var existing = (await users.GetClaimsAsync(user)).Where(c => c.Type == claimType).ToList();
            if (existing.Count == 0)
            {
                return await users.AddClaimAsync(user, new Claim(claimType, value));
            }

            // Doubles of the claim are dropped, so only one value stays.
            var removed = existing.Count > 1 ? await users.RemoveClaimsAsync(user, existing.Skip(1)) : IdentityResult.Success;
            return removed.Succeeded ? await users.ReplaceClaimAsync(user, existing[0], new Claim(claimType, value)) : removed;
        });
        // A concurrency failure means a parallel request of the same user wrote the claim first; nothing is left to do.
        if (!result.Succeeded && result.Errors.Any(e => e.Code != nameof(IdentityErrorDescriber.ConcurrencyFailure)))
        {
            // Throws only when some error has another code; a failure that carries only
            // concurrency errors, or no errors at all, is ignored.
            throw new InvalidOperationException(string.Join("; ", result.Errors.Select(e => e.Description)));
        }
    }

    public Task<IList<UserLoginInfo>> GetLoginsAsync(string userId) =>
        WithUserAsync<IList<UserLoginInfo>>(userId, (users, user) => user == null ? Task.FromResult<IList<UserLoginInfo>>([]) : users.GetLoginsAsync(user));

    /// <summary>
    /// Takes the first claim of the type. A missing claim, or a value that is not "true" or "false"
    /// in any letter case, yields false.
    /// </summary>
    public bool GetBoolClaim(IEnumerable<Claim> claims, string claimType) =>
        bool.TryParse(claims.FirstOrDefault(c => c.Type == claimType)?.Value, out var value) && value;

    public bool GetPasswordChangeRequiredClaim(IEnumerable<Claim> claims) => GetBoolClaim(claims, PasswordChangeRequiredClaimType);

    /// <summary>
    /// Parsed with the invariant culture; a value with no zone is read as UTC and the result has
    /// Kind Utc. A missing or unparsable value yields null.
    /// </summary>
    public DateTime? GetLastPasswordChangeDateClaim(IEnumerable<Claim> claims) =>
        DateTime.TryParse(claims.FirstOrDefault(c => c.Type == LastPasswordChangeDateClaimType)?.Value,
            CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
            ? date
            : null;

    /// <summary>
    /// Null when the claims hold no session claim; when there are several, the first one is taken.
    /// </summary>
    public string? GetSessionIdClaim(IEnumerable<Claim> claims) => claims.FirstOrDefault(c => c.Type == SessionIdClaimType)?.Value;

    public async Task<string> GetDefaultAdminIdAsync() =>
        (await FindDefaultAdminAsync()).Id;

    public async Task<bool> GetDefaultAdminHasActiveDirectoryAccountAsync()
    {
        // The administrator lookup and the login lookup each run in their own scope.
        var logins = await GetLoginsAsync((await FindDefaultAdminAsync()).Id);
        // Only the provider names "Active Directory" and "Kerberos" count.
        return logins.Any(l => l.LoginProvider is "Active Directory" or "Kerberos");
    }

    /// <summary>
    /// The administrator that the database initializer creates.
    /// </summary>
    private async Task<MasterAppUser> FindDefaultAdminAsync()
    {
        // The login comes from DefaultAdmin:Login, or "admin" when that key is unset; if no such
        // user exists, InvalidOperationException is thrown.
        var login = _configuration["DefaultAdmin:Login"] ?? "admin";
        using var scope = _scopeFactory.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>().FindByNameAsync(login)
               ?? throw new InvalidOperationException($"The default administrator \"{login}\" does not exist.");
    }

    /// <summary>
    /// Finds the user by id and passes both the UserManager and the user, which may be null, to
    /// action. The action is awaited inside the using, so the scope stays alive until its task
    /// ends; disposing the scope earlier would dispose the UserManager in the middle of the call.
    /// </summary>
    private async Task<T> WithUserAsync<T>(string userId, Func<UserManager<MasterAppUser>, MasterAppUser?, Task<T>> action)
    {
        using var scope = _scopeFactory.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<MasterAppUser>>();
        return await action(users, await users.FindByIdAsync(userId));
    }

    /// <summary>
    /// The failure that the write methods return for an unknown user id, with the code
    /// UserNotFound.
    /// </summary>
    internal static IdentityResult UserNotFound(string userId) =>
        IdentityResult.Failed(new IdentityError { Code = "UserNotFound", Description = $"User {userId} does not exist." });
}
