/*
 * Builds Identity errors for missing users, missing roles and reused passwords. Each error uses
 * its method's name as the code and a localized shared resource string as the description.
 */
using Master.Shared;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace Master.Resources;

public sealed class MasterUserIdentityErrorDescriber : IMasterUserIdentityErrorDescriber
{
    private readonly IStringLocalizer<SharedResource> _localizer;

    public MasterUserIdentityErrorDescriber(IStringLocalizer<SharedResource> localizer)
    {
        _localizer = localizer;
    }

    public IdentityError UserNotFound()
    {
        return new IdentityError
        {
            Code = nameof(UserNotFound),
            Description = _localizer["UserNotFound"]
        };
    }

    /// <inheritdoc />
    public IdentityError RoleNotFound(string roleName)
    {
        // The role name fills the {0} slot of the localized text.
        return new IdentityError
        {
            Code = nameof(RoleNotFound),
            Description = string.Format(_localizer["RoleNotFound"], roleName)
        };
    }

    public IdentityError PasswordFoundInHistory(int historyLength)
    {
        return new IdentityError
        {
            Code = nameof(PasswordFoundInHistory),
            Description = GetPasswordHistoryErrorDescription(historyLength)
        };
    }

    /// <summary>
    /// Picks the resource key by count and formats the count into it: 1 uses
    /// PasswordFoundInHistory1 and 3 uses PasswordFoundInHistory24, while 0, negatives and 5 or
    /// more fall back to PasswordFoundInHistory.
    /// </summary>
    private string GetPasswordHistoryErrorDescription(int historyLength) =>
        _localizer[historyLength switch
        {
            1 => "PasswordFoundInHistory1",
            >= 2 and <= 4 => "PasswordFoundInHistory24",
            _ => "PasswordFoundInHistory"
        }, historyLength];
}
