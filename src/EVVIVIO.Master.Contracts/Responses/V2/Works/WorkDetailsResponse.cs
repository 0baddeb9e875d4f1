/*
 * Describes a stored work definition with the same fields that WorkDefinitionApiModel carries,
 * plus its Id.
 */
using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.Contracts.Responses.V2.Works;

/// <summary>
/// A work definition with its parameters.
/// </summary>
public class WorkDetailsResponse
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long ProjectId { get; set; }

    public long? UsedProjectVersionId { get; set; }

    public long? WorkQueueId { get; set; }

    public int? WorkQueueMaxUnhandledElements { get; set; }

    public int? WorkQueueStartTimeout { get; set; }

    public int? ExecutionTimeout { get; set; }

    public bool IsRepeatable { get; set; }

    public StatusLog LoggingMode { get; set; }

    public bool CreateSession { get; set; }

    public long? AccessGroupId { get; set; }

    /// <summary>
    /// Both lists start empty and are not nullable, unlike on WorkDefinitionApiModel, and
    /// WorkParams here holds WorkParamModel items.
    /// </summary>
    public List<long> AgentGroupIds { get; set; } = [];

    public List<WorkParamModel> WorkParams { get; set; } = [];
}
