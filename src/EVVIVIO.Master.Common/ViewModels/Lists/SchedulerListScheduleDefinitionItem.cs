using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// The schedule definition of a scheduler list row, with its mode.
/// </summary>
public record SchedulerListScheduleDefinitionItem(long? Id, string Name, ScheduleMode ScheduleMode) : IdNameItem(Id, Name);
