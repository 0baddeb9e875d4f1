namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// Source of the V2 works mapping to <c>WorkListResponseAgentItem</c>.
/// </summary>
public class WorkDefinitionListAgentItem
{
}
