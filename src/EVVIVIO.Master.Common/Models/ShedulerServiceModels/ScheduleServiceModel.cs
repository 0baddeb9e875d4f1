using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Models.ShedulerServiceModels;

/// <summary>
/// What a scheduler's Quartz job needs to book its next calendar start; travels in the job's data.
/// </summary>
/// <param name="CalendarData">the calendar dates, separated by ';'</param>
/// <param name="AuthorTimeZoneOffset">the author's offset from UTC in whole hours</param>
/// <param name="CalendarStartTimes">the start times of each date, separated by ','</param>
public record ScheduleServiceModel(
    long SchedulerId,
    string? CalendarData,
    int AuthorTimeZoneOffset,
    string? CalendarStartTimes,
    long? WorkDefinitionId,
    long? WorkflowSchemaId,
    ScheduleMode ScheduleMode);
