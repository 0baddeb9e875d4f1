using Microsoft.AspNetCore.Authorization;

namespace Master.UserAuth;

/// <summary>
/// A custom authorization requirement that checks if the user has a specific target claim.
/// </summary>
internal class TargetRequirement : IAuthorizationRequirement
{

    /// <summary>
    /// Gets the set of target values that are allowed for authorization.
    /// </summary>
    public HashSet<string> Targets { get; private set; } = [];
    
    /// <summary>
    /// Initializes a new instance of the <see cref="TargetRequirement"/> class with a single target.
    /// </summary>
    /// <param name="target">The target value to require.</param>
    public TargetRequirement(string target)
    {
        // The set starts empty, so this single target is the only allowed value.
        Targets.Add(target);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TargetRequirement"/> class with multiple targets.
    /// </summary>
    /// <param name="targets">The target values to require (any one of them will satisfy the requirement).</param>
    public TargetRequirement(params string[] targets)
    {
        foreach (var target in targets)
        {
            Targets.Add(target);
        }
    }
}

/// <summary>
/// Succeeds only when the user's first "target" claim is one of the allowed targets; otherwise it
/// leaves the requirement unmet rather than failing it.
/// </summary>
internal class TargetRequirementHandler : AuthorizationHandler<TargetRequirement>
{
    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, TargetRequirement requirement)
    {
        if (!context.User.HasClaim(h => h.Type == "target"))
        {
            return Task.CompletedTask;
        }
        
        // Only the first "target" claim is compared, so a user carrying several target claims is
        // judged by the earliest one.
        var targetClaime = context.User.FindFirst(f => f.Type == "target").Value;
        if (requirement.Targets.Contains(targetClaime))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
