namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.FilterSets;

/// <summary>
/// One condition of a saved filter set (FilterSetMappingProfile). No caller reads a member yet.
/// </summary>
public class FilterSetItemModel
{
}
