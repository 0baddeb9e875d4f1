using Microsoft.AspNetCore.Identity;
using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.MasterUser;

/// <summary>
/// Outcome of creating, changing or deleting a user.
/// </summary>
public abstract record MasterUserOperationResult
{
    public sealed record Succeed(MasterAppUser User) : MasterUserOperationResult;

    public sealed record Failed(IdentityResult Result) : MasterUserOperationResult;
}
