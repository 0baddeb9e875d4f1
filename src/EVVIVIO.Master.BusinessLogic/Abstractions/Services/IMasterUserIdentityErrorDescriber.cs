/*
 * Builds IdentityErrors for a missing user, a missing named role, and a password that appears in
 * the password history.
 */
using Microsoft.AspNetCore.Identity;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IMasterUserIdentityErrorDescriber
{
    IdentityError UserNotFound();

    IdentityError RoleNotFound(string roleName);

    IdentityError PasswordFoundInHistory(int historyLength);
}
