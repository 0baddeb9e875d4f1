namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// Source of the V2 works mapping to <c>WorkListResponseQueueItem</c>.
/// </summary>
public class WorkDefinitionListQueueItem
{
}
