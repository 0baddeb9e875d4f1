namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;

/// <summary>
/// A work definition that runs on an agent, mapped by name to DependentWorkDefinitionInputViewModel.
/// </summary>
public class AgentDependentWorkDefinitionModel
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;
}
