/*
 * Turns optional access-group data into strings: a nullable id becomes its text or an empty
 * string, and a group becomes a one-name array or an empty array.
 */
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Mappings.CustomTypeConverters
{
    internal static class ObsoleteGroupListConverter
    {
        public static string AccessGroupIdToGroups(long? accessGroupId)
        {
            if (!accessGroupId.HasValue)
                return string.Empty;

            return accessGroupId.Value.ToString();
        }


        public static string[] AccessIdToGroupNames(AccessGroup? accessGroup)
        {
            if (accessGroup == null)
                return Array.Empty<string>();

            return new string[] { accessGroup.Name };
        }
    }
}
