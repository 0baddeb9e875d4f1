/*
 * Form models for schedule definitions hold a name, schedule mode, optional cron expression and
 * calendar dates kept as one semicolon-joined string. The create and edit variants add nothing.
 * The delete model carries only id, name and cron expression.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.ViewModels.ScheduleTypes;

public class ScheduleDefinitionViewModel
{
    public long Id { get; set; }

    [Required]
    [MaxLength(100)]
    [Display(Name = "Name")]
    public string Name { get; set; } = null!;

    [Display(Name = "ScheduleType_ScheduleMode")]
    public ScheduleMode ScheduleMode { get; set; }

    [MaxLength(100)]
    [Display(Name = "Cron_Expression")]
    public string? CronExpression { get; set; }

    public string? CalendarData { get; set; }

    /// <summary>
    /// Recomputed on each read, so every access parses CalendarData again. Dates stored out of
    /// order come back ascending.
    /// </summary>
    public List<DateOnly> CalendarDates => SplitCalendarData(CalendarData);
    
    [Display(Name = "ScheduleType_CalendarStartTime")]
    public string CalendarStartTimes { get; set; } = null!;

    /// <summary>
    /// Null or empty input gives an empty list. Otherwise each semicolon-separated piece goes
    /// through DateOnly.Parse with the current culture, which throws on a malformed or blank piece,
    /// such as one left by a trailing semicolon.
    /// </summary>
    private static List<DateOnly> SplitCalendarData(string? calendarData) =>
        !string.IsNullOrEmpty(calendarData)
            ? calendarData
                .Split(";")
                .Select(DateOnly.Parse)
                .OrderBy(p => p)
                .ToList()
            : [];
}

public class ScheduleDefinitionViewModelCreate : ScheduleDefinitionViewModel
{
    
}

public class ScheduleDefinitionViewModelEdit : ScheduleDefinitionViewModel
{
    
}

public class ScheduleTypeViewModelDelete
{
    public long Id { get; set; }

    [Required]
    [MaxLength(100)]
    [Display(Name = "Name")]
    public string Name { get; set; } = null!;

    [MaxLength(100)]
    [Display(Name = "Cron_Expression")]
    public string? CronExpression { get; set; }
}
