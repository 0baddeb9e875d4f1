namespace EVVIVIO.Master.Contracts.Responses.V2.Works;

/// <summary>
/// Target of the V2 works mapping of <c>WorkDefinitionListQueueItem</c>.
/// </summary>
public class WorkListResponseQueueItem
{
}
