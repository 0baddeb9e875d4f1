/*
 * Creates, lists, revokes, deletes and checks users' personal access tokens. The plain token text
 * leaves the service only once, as the return value of CreateAsync. The database keeps the token's
 * hash, a short display prefix, the scope list and the expiry, so ValidateAsync finds a token by
 * hashing what the client sent. Validation also records when a token was last used. Revoke and
 * delete act only on a token that belongs to the given user.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.NuGetServer.Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.NuGetServer.Core.Services;

/// <summary>
/// Personal access tokens: "evvivio-" and 32 random bytes; only their SHA-256 is stored, with the
/// scope names (<see cref="PatScope"/>) separated by commas.
/// </summary>
public class PersonalAccessTokenService : IPersonalAccessTokenService
{
    /// <summary>
    /// Also the start of the stored TokenPrefix, which keeps these characters plus the first four
    /// of the random part.
    /// </summary>
    private const string Prefix = "evvivio-";
    private readonly IMasterDatabaseFactory _database;

    public PersonalAccessTokenService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    public async Task<PersonalAccessTokenCreateResult> CreateAsync(string? userId, string name, IReadOnlyCollection<PatScope> scopes, DateTime? expiresAt)
    {
        // A null or empty owner throws before any token is generated.
        ArgumentException.ThrowIfNullOrEmpty(userId);
        // 32 random bytes encode to 43 Base64Url characters without padding, so a token is 51
        // characters long.
        var value = Prefix + Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        // TokenPrefix is the first 12 characters: the 8 of the prefix and 4 of the random part. An
        // expiry of Unspecified kind is taken as UTC already, while Local times are converted to
        // UTC.
        var token = new PersonalAccessToken
        {
            UserId = userId,
            Name = name,
            TokenPrefix = value[..(Prefix.Length + 4)],
            TokenHash = Hash(value),
            Scopes = string.Join(",", scopes.Distinct()),
            ExpiresAt = expiresAt is { Kind: DateTimeKind.Unspecified } ? DateTime.SpecifyKind(expiresAt.Value, DateTimeKind.Utc) : expiresAt?.ToUniversalTime(),
            CreatedOn = DateTime.UtcNow,
        };
        await _database.RunInTransactionAsync(async db =>
        {
            db.Insert(token);
            await db.CommitAsync();
        });
        // The returned plain value cannot be recovered later from the stored SHA-256.
        return new PersonalAccessTokenCreateResult(token.Id, value);
    }

    /// <summary>
    /// Returns all of the user's tokens, newest first, including revoked and expired ones.
    /// </summary>
    public Task<List<PersonalAccessToken>> ListByUserAsync(string? userId) =>
        _database.QueryAsync<PersonalAccessToken>(q => q.Where(t => t.UserId == userId).OrderByDescending(t => t.CreatedOn).ToListAsync());

    /// <exception cref="ItemNotFoundException">the user has no token of that id</exception>
    public Task RevokeAsync(long tokenId, string? userId) => ChangeAsync(tokenId, userId, (db, token) => token.IsRevoked = true);

    /// <exception cref="ItemNotFoundException">the user has no token of that id</exception>
    public Task DeleteAsync(long tokenId, string? userId) => ChangeAsync(tokenId, userId, (db, token) => db.Delete(token));

    public async Task<PersonalAccessToken?> ValidateAsync(string token)
    {
        // Null or empty input is rejected without querying the database.
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }

        // The same hashing as at creation lets the lookup compare TokenHash exactly. The query
        // also skips revoked tokens and tokens whose expiry has passed.
        var hash = Hash(token);
        var now = DateTime.UtcNow;
        var pat = await _database.QuerySingleAsync<PersonalAccessToken>(q =>
            q.FirstOrDefaultAsync(t => t.TokenHash == hash && !t.IsRevoked && (t.ExpiresAt == null || t.ExpiresAt > now)));
        // The time of use is kept to the minute, so that a burst of requests writes it once.
        if (pat != null && (pat.LastUsedAt == null || pat.LastUsedAt < now.AddMinutes(-1)))
        {
            // The returned object gets the new time directly. The write goes through a fresh
            // lookup in its own transaction, and writes nothing if the token is gone by then.
            pat.LastUsedAt = now;
            await _database.RunInTransactionAsync(async db =>
            {
                var stored = await db.FindAsync<PersonalAccessToken>(t => t.Id == pat.Id);
                if (stored != null)
                {
                    stored.LastUsedAt = now;
                    await db.CommitAsync();
                }
            });
        }

        return pat;
    }

    /// <summary>
    /// Checks against the comma list written by CreateAsync, with trimming and a case-insensitive
    /// match on the enum name. A stored list of two names therefore matches either of them, in any
    /// case.
    /// </summary>
    public bool HasScope(PersonalAccessToken token, PatScope scope) =>
        token.Scopes.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Contains(scope.ToString(), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Uppercase hex of SHA-256 over the token's UTF-8 bytes, always 64 characters.
    /// </summary>
    private static string Hash(string token) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(token)));

    /// <summary>
    /// Looks the token up by id and owner together, so another user's token id throws
    /// ItemNotFoundException instead of being changed. The change and the commit share one
    /// transaction.
    /// </summary>
    private Task ChangeAsync(long tokenId, string? userId, Action<IMasterUnitOfWork, PersonalAccessToken> change) =>
        _database.RunInTransactionAsync(async db =>
        {
            var token = await db.FindAsync<PersonalAccessToken>(t => t.Id == tokenId && t.UserId == userId)
                        ?? throw new ItemNotFoundException($"Personal access token {tokenId} not found");
            change(db, token);
            await db.CommitAsync();
        });
}
