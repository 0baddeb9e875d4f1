namespace EVVIVIO.Master.Workflows.Contracts.Models;

public static class PortOutcomesExtensions
{
    /// <summary>
    /// The outcome's name as a link stores it for its port; a combination of outcomes that has no
    /// name of its own gives its member names joined by commas.
    /// </summary>
    public static string ToValidString(this PortOutcomes outcome) => outcome.ToString();
}
