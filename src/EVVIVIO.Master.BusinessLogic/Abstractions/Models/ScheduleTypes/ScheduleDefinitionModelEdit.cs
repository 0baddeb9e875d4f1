namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.ScheduleTypes;

/// <summary>
/// A stored schedule definition as it is shown and edited.
/// </summary>
public class ScheduleDefinitionModelEdit : ScheduleDefinitionModel
{
    /// <summary>
    /// The schedulers that use the definition, by id; a definition that has any is not deleted.
    /// </summary>
    public Dictionary<long, string> DependentSchedulers { get; set; } = [];
}
