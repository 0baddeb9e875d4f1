/*
 * Identifies one access-group and agent-group pairing to remove, keeping each side's id for
 * posting back and its name for display.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels
{
    public class GroupAgentGroupViewModelRemove
    {
        public int GroupId { get; set; }

        [Display(Name = "AccessGroup")]
        public string GroupName { get; set; } = null!;

        public int AgentGroupId { get; set; }

        [Display(Name = "AgentGroup")]
        public string AgentGroupName { get; set; } = null!;
    }
}
