/*
 * Holds one workflow as a list row, with the instance id, time and status of its last run. Id,
 * LastInstanceId and LastStatusTime are marked Visible = false. The access group comes as a plain
 * name rather than an IdNameItem.
 */
using System.Text.Json.Serialization;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A row of the workflow list with the state of its last run.
/// </summary>
public class WorkflowListItem
{
    [ColumnDefinition(Visible = false)]
    public long Id { get; set; }

    [ColumnDefinition]
    public string Name { get; set; }

    [ColumnDefinition]
    public string Description { get; set; }

    [ColumnDefinition(Visible = false)]
    public Guid? LastInstanceId { get; set; }

    [ColumnDefinition]
    public DateTime CreatedOn { get; set; }

    [ColumnDefinition(Visible = false)]
    public DateTime? LastStatusTime { get; set; }

    [ColumnDefinition]
    public DateTime? ModifiedOn { get; set; }

    /// <summary>
    /// The converter writes LastStatus to JSON as its enum member name rather than its number, and
    /// reads it back the same way.
    /// </summary>
    [ColumnDefinition]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public WorkflowStatuses? LastStatus { get; set; }

    [ColumnDefinition]
    public string AccessGroupName { get; set; }

    [ColumnDefinition]
    public string ServiceField { get; set; }
}
