/*
 * Entity for an access group: a named record with creation and change times, linked to agent
 * groups directly and to user groups through AccessGroupToUserGroup link rows.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class AccessGroup : IEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public ICollection<AgentGroup> AgentGroups { get; set; } = new List<AgentGroup>();
    /// <summary>
    /// Link rows that UserGroups reads; UserGroups builds a new list from them on every read, so it
    /// is empty unless these links are loaded.
    /// </summary>
    public List<AccessGroupToUserGroup> AccessGroupToUserGroups { get; set; } = new List<AccessGroupToUserGroup>();

    /// <summary>
    /// The linked user groups, read through the loaded links.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public List<UserGroup> UserGroups => AccessGroupToUserGroups.Select(l => l.UserGroup).ToList();
}
