/*
 * Serves the signed-in user's Personal Access Tokens over versioned REST routes: create, list,
 * revoke and delete. Each action checks its input, then calls the injected token service with the
 * current user's Id. The service does the storage work and hands back the data the controller maps
 * into response contracts. Access is gated twice: at class level by authentication scheme and
 * policy, and per action by a permission attribute.
 */
using Asp.Versioning;

using Master.Attributes;
using Master.UserAuth.Permissions;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Contracts.Requests.V2.PersonalAccessTokens;
using EVVIVIO.Master.Contracts.Responses.V2.PersonalAccessTokens;
using EVVIVIO.Master.NuGetServer.Core.Services;

namespace Master.Api.Controllers.V2;

/// <summary>
/// A caller may authenticate with either a bearer token or a personal access token. The exception
/// filter is resolved through ServiceFilter, so it must be registered in dependency injection.
/// </summary>
[ApiVersion("2.0")]
[ApiController]
[Authorize(AuthenticationSchemes = "Bearer,PersonalAccessTokenScheme", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<PersonalAccessTokensApiController>))]
[Route("api/v{version:apiVersion}/personal-access-tokens")]
public class PersonalAccessTokensApiController : ControllerBase
{
    private readonly IPersonalAccessTokenService _patService;
    /// <summary>
    /// Every action passes this user's Id to the service.
    /// </summary>
    private readonly IMasterUser _currentUser;

    public PersonalAccessTokensApiController(
        IPersonalAccessTokenService patService,
        IMasterUser currentUser)
    {
        _patService = patService;
        _currentUser = currentUser;
    }

    /// <summary>
    /// Create a new Personal Access Token.
    /// </summary>
    /// <param name="request">Token creation request with name, scopes, and optional expiration.</param>
    /// <returns>The created PAT with the plaintext token (returned only once).</returns>
    [HttpPost]
    [Consumes("application/json")]
    [PermissionAuthorize(PermissionEnum.PatCreate)]
    [ProducesResponseType(typeof(PatCreateResponse), 201)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Create(
        [FromBody] PatCreateRequest request)
    {
        // Validate name
        if (string.IsNullOrWhiteSpace(request.Name))
        {
            return BadRequest("Token name is required.");
        }

        // Validate scopes
        if (request.Scopes == null || request.Scopes.Count == 0)
        {
            return BadRequest("At least one scope is required.");
        }

        // Parse scopes
        if (_currentUser.Id == null)
        {
            // This check runs only after the name and scopes have passed validation, and it
            // answers with 400, not 401.
            return BadRequest("Invalid user context.");
        }
        // Parsing ignores case, so "read" and "Read" resolve to the same member. Duplicates are
        // kept. The first unknown string stops the whole request, so no token is created with only
        // part of the requested scopes.
        var scopes = new List<PatScope>();
        foreach (var scopeString in request.Scopes)
        {
            if (!Enum.TryParse<PatScope>(scopeString, ignoreCase: true, out var scope))
            {
                return BadRequest($"Invalid scope: '{scopeString}'. Valid scopes: {string.Join(", ", Enum.GetNames<PatScope>())}");
            }
            scopes.Add(scope);
        }

        // Validate expiration (in the future if specified)
        if (request.ExpiresAt.HasValue)
        {
            // The value is compared with UtcNow, so ExpiresAt is read as UTC. A time equal to now
            // is rejected.
            if (request.ExpiresAt.Value <= DateTime.UtcNow)
            {
                return BadRequest("Expiration date must be in the future.");
            }
        }

        // The plaintext token comes back only from this call. List shows just the stored prefix.
        var (tokenId, plaintextToken) = await _patService.CreateAsync(
            _currentUser.Id,
            request.Name,
            scopes,
            request.ExpiresAt);

        // Scopes are sent back as enum names, so an input of "READ" is returned in the enum's own
        // spelling, not as typed.
        var response = new PatCreateResponse
        {
            Id = tokenId,
            Token = plaintextToken,
            Name = request.Name,
            Scopes = scopes.Select(s => s.ToString()).ToList(),
            ExpiresAt = request.ExpiresAt
        };

        return StatusCode(201, response);
    }

    /// <summary>
    /// List all Personal Access Tokens for the current user.
    /// </summary>
    /// <returns>List of PATs (without plaintext tokens).</returns>
    [HttpGet]
    [PermissionAuthorize(PermissionEnum.PatRead)]
    [ProducesResponseType(typeof(List<PatListItem>), 200)]
    public async Task<IActionResult> List()
    {
        var tokens = await _patService.ListByUserAsync(_currentUser.Id);

        // The service stores scopes as one comma-separated string. RemoveEmptyEntries makes an
        // empty string become an empty list.
        var result = tokens.Select(t => new PatListItem
        {
            Id = t.Id,
            Name = t.Name,
            TokenPrefix = t.TokenPrefix,
            Scopes = t.Scopes.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList(),
            ExpiresAt = t.ExpiresAt,
            LastUsedAt = t.LastUsedAt,
            IsRevoked = t.IsRevoked,
            CreatedOn = t.CreatedOn
        }).ToList();

        return Ok(result);
    }

    /// <summary>
    /// Revoke a Personal Access Token (disable it without deleting).
    /// </summary>
    /// <param name="id">Token ID.</param>
    /// <returns>No content on success.</returns>
    [HttpPost("{id}/revoke")]
    [PermissionAuthorize(PermissionEnum.PatCreate)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Revoke(string id)
    {
        // A non-numeric, zero or negative id throws instead of returning BadRequest. The class's
        // exception filter then shapes the response.
        if (!long.TryParse(id, out var tokenId) || tokenId <= 0)
        {
            throw new ArgumentException("Token ID must be a positive integer.");
        }
        // The caller's Id goes to the service together with the token id.
        await _patService.RevokeAsync(tokenId, _currentUser.Id);
        return NoContent();
    }

    /// <summary>
    /// Permanently delete a Personal Access Token.
    /// </summary>
    /// <param name="id">Token ID.</param>
    /// <returns>No content on success.</returns>
    [HttpDelete("{id}")]
    [PermissionAuthorize(PermissionEnum.PatCreate)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Delete(string id)
    {
        if (!long.TryParse(id, out var tokenId) || tokenId <= 0)
        {
            throw new ArgumentException("Token ID must be a positive integer.");
        }
        // This is the same validation and call shape as Revoke, but it removes the token rather
        // than disabling it.
        await _patService.DeleteAsync(tokenId, _currentUser.Id);
        return NoContent();
    }
}
