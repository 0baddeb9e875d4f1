namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A work definition as lists of work definitions return it.
/// </summary>
public class WorkDefinitionListItem
{
    public long Id { get; set; }

    public string Name { get; set; }

    public string? Description { get; set; }

    public long? QueueId { get; set; }

    public WorkDefinitionListProjectItem Project { get; set; }

    public WorkDefinitionListStatusItem Status { get; set; }

    public IdNameItem AccessGroup { get; set; }
}
