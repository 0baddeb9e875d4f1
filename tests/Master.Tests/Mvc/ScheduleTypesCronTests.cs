/*
 * Calls the cron description method directly on a controller built without a host or dependencies,
 * and checks the text it returns.
 */
using Master.Controllers;

namespace Master.Tests.Mvc;

/// <summary>
/// The schedule definition screen describes a cron by its next run times.
/// </summary>
public class ScheduleTypesCronTests
{
    /// <summary>
    /// All nine dependencies are null; the tests call only GetDescriptionOfCRON.
    /// </summary>
    private static readonly ScheduleTypesController Controller = new(null!, null!, null!, null!, null!, null!, null!, null!, null!);

    [Fact]
    public void Describes_a_cron_by_its_next_five_run_times()
    {
        // "30 12 * * *" runs at minute 30 of hour 12 every day, so each of the five times, split
        // on "; ", contains 12:30.
        var runTimes = Controller.GetDescriptionOfCRON("30 12 * * *", "en-US").Split("; ");

        Assert.Equal(5, runTimes.Length);
        Assert.All(runTimes, time => Assert.Contains("12:30", time));
    }

    [Fact]
    public void An_invalid_cron_is_answered_with_the_parser_message()
    {
        // An unparsable cron still returns text, the parser's message, rather than an empty
        // string.
        Assert.False(string.IsNullOrEmpty(Controller.GetDescriptionOfCRON("not a cron", "en-US")));
    }
}
