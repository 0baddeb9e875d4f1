/*
 * Decides whether an item's privacy settings are allowed for a user. An admin editing another
 * user's item passes outright. A user without private items may only save non-private items.
 * Otherwise an item must be either private with no access group, or non-private with one.
 */
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models;

namespace Master.Models.Validators;
public static class PrivateItemValidator
{
    public static async Task<bool> ValidateAsync(IMasterUser user, IPrivateItemModel model)
    {
        bool isValid = await ValidateAsync(user, model.IsPrivate, model.AccessGroupId, model.CreatedBy);

        return isValid;
    }

    public static async Task<bool> ValidateAsync(IMasterUser user, bool isPrivate, long? accessGroupId, string createdBy = "")
    {
        if (IsAdminEditingOthersItem(user, createdBy))
        {
            return true;
        }

        if (!await user.UsesPrivateItemsAsync())
        {
            return !isPrivate;
        }

        return (isPrivate && accessGroupId is null) || (!isPrivate && accessGroupId is not null);
    }

    private static bool IsAdminEditingOthersItem(IMasterUser user, string createdBy)
    {
        // With the default empty createdBy the admin bypass never applies, and the id comparison
        // ignores case.
        return !string.IsNullOrEmpty(createdBy) &&
               user is not null &&
               user.Id is not null &&
               !user.Id.Equals(createdBy, StringComparison.OrdinalIgnoreCase) &&
               user.IsAdmin;
    }
}
