namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A work definition that depends on the item being edited or deleted, shown by name.
/// </summary>
public class DependentWorkDefinitionInputViewModel
{
    public long Id { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string AccessGroupName { get; set; }

    public string ProjectName { get; set; }

    public string Status { get; set; }
}
