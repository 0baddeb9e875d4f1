using System.Text.Json;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace EVVIVIO.Master.Workflows.Core.Data.Serializers;

/// <summary>
/// Writes and reads a list of activity parameters as JSON, in the form of the activity sequence.
/// </summary>
public static class ActivityParametersSerializer
{
    public static string Serialize(List<ActivityParameter> parameters) => JsonSerializer.Serialize(parameters, ActivitySequenceSerializer.Options);

    public static List<ActivityParameter> Deserialize(string? json) =>
        string.IsNullOrWhiteSpace(json) ? [] : JsonSerializer.Deserialize<List<ActivityParameter>>(json, ActivitySequenceSerializer.Options) ?? [];
}
