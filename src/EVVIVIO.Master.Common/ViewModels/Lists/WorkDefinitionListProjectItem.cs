namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The RPA project of a work definition row.
/// </summary>
public class WorkDefinitionListProjectItem
{
    public long Id { get; set; }

    public string Name { get; set; }
}
