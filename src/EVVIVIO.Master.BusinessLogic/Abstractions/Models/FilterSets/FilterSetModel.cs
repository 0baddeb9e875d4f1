namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.FilterSets;

/// <summary>
/// A saved filter set as FilterSetMappingProfile maps it between the view model and the entity. No caller reads a member yet.
/// </summary>
public class FilterSetModel
{
}
