using EVVIVIO.Master.Common.Models.Entities;
using Master.ViewModels.WorkDefinitions;

namespace Master.Models.Validators;

/// <summary>
/// The agent-group half of the work definition access-group check.
/// </summary>
public partial class WorkDefinitionViewModelValidator<T>
{
    /// <summary>
    /// Every agent group either has no access group or includes the work definition's one.
    /// </summary>
    private static bool CheckAgentGroupValidity(WorkDefinitionViewModel model, List<AgentGroup>? agentGroups)
    {
        return agentGroups == null || agentGroups.TrueForAll(ag =>
            ag.AccessGroups == null || ag.AccessGroups.Count == 0 ||
            ag.AccessGroups.Any(g => g.Id == model.AccessGroupId));
    }
}
