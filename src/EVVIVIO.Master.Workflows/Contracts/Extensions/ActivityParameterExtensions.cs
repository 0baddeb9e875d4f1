using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace EVVIVIO.Master.Workflows.Contracts.Extensions;

public static class ActivityParameterExtensions
{
    /// <summary>
    /// The first parameter of the name and kind, or null.
    /// </summary>
    public static T? GetParameter<T>(this IEnumerable<ActivityParameter> parameters, string name) where T : ActivityParameter =>
        parameters.OfType<T>().FirstOrDefault(p => p.Name == name);
}
