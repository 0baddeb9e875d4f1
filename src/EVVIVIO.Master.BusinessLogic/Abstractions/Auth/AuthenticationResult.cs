using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.UserAuth;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Auth;

/// <summary>
/// Outcome of a sign-in attempt and, when it succeeded, the user signed in.
/// </summary>
public sealed class AuthenticationResult
{
    public AuthenticationState State { get; init; }

    public MasterAppUser? CurrentUser { get; init; }
}
