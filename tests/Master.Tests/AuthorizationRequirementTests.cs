/*
 * Checks that the target-claim authorization handler succeeds only when a principal's first target
 * claim is one of the requirement's allowed targets, by running the handler on a hand-built
 * context and reading its success flag.
 */
using System.Security.Claims;
using Master.UserAuth;
using Microsoft.AspNetCore.Authorization;

namespace Master.Tests;

public class AuthorizationRequirementTests
{
    private static async Task<bool> IsAuthorized(TargetRequirement requirement, params string[] targets)
    {
        // Each target becomes its own claim in the given order, so the first argument is the first
        // target claim; with no arguments the principal has no target claim at all.
        var user = new ClaimsPrincipal(new ClaimsIdentity(targets.Select(t => new Claim("target", t)), "test"));
        var context = new AuthorizationHandlerContext([requirement], user, null);
        await new TargetRequirementHandler().HandleAsync(context);
        return context.HasSucceeded;
    }

    [Fact]
    public async Task TargetRequirementIsMetOnlyByAnAllowedFirstTargetClaim()
    {
        var requirement = new TargetRequirement("api", "hub");

        Assert.True(await IsAuthorized(requirement, "hub"));
        Assert.False(await IsAuthorized(requirement, "nuget"));
        Assert.False(await IsAuthorized(requirement));
        // Here "api" is allowed but comes second, so only the first claim may decide.
        Assert.False(await IsAuthorized(requirement, "nuget", "api"));
    }
}
