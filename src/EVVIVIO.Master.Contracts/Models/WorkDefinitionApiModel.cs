/*
 * Carries the fields of a work definition that the create and update requests inherit, with
 * LoggingMode a StatusLog enum from Common.Enums.
 */
using EVVIVIO.Master.Common.Enums;

namespace EVVIVIO.Master.Contracts.Models;

/// <summary>
/// The fields of a work definition as the V2 API takes them.
/// </summary>
public class WorkDefinitionApiModel
{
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

    public List<long>? AgentGroupIds { get; set; }

    /// <summary>
    /// WorkParams starts as an empty list but stays nullable, so a caller may still send null.
    /// AgentGroupIds has no default and starts null.
    /// </summary>
    public List<WorkParamApiModel>? WorkParams { get; set; } = [];
}
