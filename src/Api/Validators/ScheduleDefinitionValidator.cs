/*
 * Validates a schedule definition according to its ScheduleMode, which is matched
 * case-insensitively. Cron mode requires a parsable cron expression, and Calendar mode requires
 * non-empty CalendarData and a valid list of start times. Any other mode triggers none of these
 * rules.
 */
using FluentValidation;
using EVVIVIO.Master.Contracts.Models;
using Cronos;
using System;
using System.Globalization;

namespace Master.Api.Validators;

public class ScheduleDefinitionValidator : AbstractValidator<ScheduleDefinitionApiModel>
{
    public ScheduleDefinitionValidator()
    {
        RuleFor(x => x.CronExpression)
            .Must(CheckIfCronExprValid)
            .When(x => x.ScheduleMode.Equals("Cron", StringComparison.CurrentCultureIgnoreCase))
            .WithMessage(x => $"Invalid Cron expression: '{x.CronExpression}'");

        RuleFor(x => x.CalendarData)
            .NotEmpty()
            .When(x => x.ScheduleMode.Equals("Calendar", StringComparison.CurrentCultureIgnoreCase))
            .WithMessage("Calendar data is not defined");

        RuleFor(x => x.CalendarStartTimes)
            .Must((x, y) => CheckIfCalendarStartTimesValid(y))
            .When(x => x.ScheduleMode.Equals("Calendar", StringComparison.CurrentCultureIgnoreCase))
            .WithMessage("CalendarStartTimes data is invalid");
    }

    /// <summary>
    /// Cronos throws on a malformed expression, so validity is judged by whether Parse completes,
    /// and every exception maps to false.
    /// </summary>
    private static bool CheckIfCronExprValid(string cronExpression)
    {
        try
        {
            CronExpression.Parse(cronExpression);
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    private static bool CheckIfCalendarStartTimesValid(string calendarStartTimes)
    {
        if (string.IsNullOrEmpty(calendarStartTimes))
            return false;

        // Each comma-separated part must be exactly two-digit hours and minutes. For example,
        // "08:30,17:05" passes, but "8:30" fails, "08:30, 17:05" fails because of the leading
        // space, and the empty part left by a trailing comma fails too.
        var parts = calendarStartTimes.Split(",");
        foreach (var part in parts)
        {
            if (!TimeSpan.TryParseExact(part, @"hh\:mm", CultureInfo.InvariantCulture, out _))
                return false;
        }

        return true;
    }
}
