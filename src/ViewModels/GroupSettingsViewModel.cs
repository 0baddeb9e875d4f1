/*
 * Bundles an access group with its linked user groups and agent groups for a settings page; the
 * item classes carry just an id and name, plus a role name for user groups.
 */
using System.Collections.Generic;

namespace Master.ViewModels
{
    public class GroupSettingsViewModel
    {
        public AccessGroupViewModel AccessGroup { get; set; } = null!;
        public List<UserGroupItemViewModel> UserGroups { get; set; } = null!;
        public List<AgentGroupItemViewModel> AgentGroups { get; set; } = null!;
    }

    public class UserGroupItemViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        public string RoleName { get; set; } = null!;
    }

    public class AgentGroupItemViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
    }
}
