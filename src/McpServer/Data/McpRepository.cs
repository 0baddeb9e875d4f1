/*
 * Reads workflow schemas, work definitions, RPA parameters, workflow history, work items, data
 * queues and queue items, and maps each entity to a flat Mcp record. Every method passes a lambda
 * to the database factory's QueryAsync or QuerySingleAsync; the lambda gets a queryable of one
 * entity type, filters it, orders it and then maps the rows. List methods return arrays in
 * ascending Id order, and single lookups return null when no row matches. Only workflows and work
 * definitions exclude soft-deleted rows. Parameter values of secret types are masked before they
 * are returned.
 */
using Master.McpServer.Models;
using Microsoft.EntityFrameworkCore;

using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Workflows.Core.Data.Models;

namespace Master.McpServer.Data;

/// <summary>
///     Repository providing read-only access to Master domain entities for MCP resources and tools
/// </summary>
public sealed class McpRepository : IMcpRepository
{
  /// <summary>
  /// The only state the repository holds; every query is obtained through it, so nothing is cached
  /// between calls.
  /// </summary>
  private readonly IMasterDatabaseFactory _databaseFactory;

  public McpRepository(IMasterDatabaseFactory databaseFactory)
  {
    _databaseFactory = databaseFactory;
  }

  public async Task<McpWorkflowSchema[]> ListWorkflowsAsync()
  {
    // Include loads the access group so that AccessGroup?.Name can be read, giving null for a
    // schema without a group; ToArrayAsync runs before the Select, so full entities are loaded and
    // the mapping to the record happens in memory.
    var result = await _databaseFactory.QueryAsync<WorkflowSchema, McpWorkflowSchema[]>(async items =>
    {
      var rows = await items
        .Include(x => x.AccessGroup)
        .Where(x => !x.IsDeleted)
        .OrderBy(x => x.Id)
        .ToArrayAsync();
      return rows
        .Select(x => new McpWorkflowSchema(x.Id, x.Name, x.Description, x.AccessGroup?.Name))
        .ToArray();
    });
    return result;
  }

  public async Task<McpWorkflowSchema?> GetWorkflowByIdAsync(long id)
  {
    // Id and the IsDeleted check sit in one Where, so a soft-deleted schema gives null exactly
    // like an id that does not exist.
    var result = await _databaseFactory.QuerySingleAsync<WorkflowSchema, McpWorkflowSchema?>(async items =>
    {
      var entity = await items
        .Include(x => x.AccessGroup)
        .Where(x => x.Id == id && !x.IsDeleted)
        .FirstOrDefaultAsync();
      if (entity is null)
      {
        return null;
      }

      return new McpWorkflowSchema(entity.Id, entity.Name, entity.Description, entity.AccessGroup?.Name);
    });
    return result;
  }

  public async Task<McpWorkDefinition[]> ListWorkDefinitionsAsync()
  {
    // Same shape as ListWorkflowsAsync: soft-deleted definitions are skipped, the rest are ordered
    // by Id and the access group name may be null.
    var result = await _databaseFactory.QueryAsync<WorkDefinition, McpWorkDefinition[]>(async items =>
    {
      var rows = await items
        .Include(x => x.AccessGroup)
        .Where(x => !x.IsDeleted)
        .OrderBy(x => x.Id)
        .ToArrayAsync();
      return rows
        .Select(x => new McpWorkDefinition(x.Id, x.Name, x.Description, x.AccessGroup?.Name))
        .ToArray();
    });
    return result;
  }

  public async Task<McpWorkDefinition?> GetWorkDefinitionByIdAsync(long id)
  {
    // A soft-deleted work definition gives null, just as an unknown id does.
    var result = await _databaseFactory.QuerySingleAsync<WorkDefinition, McpWorkDefinition?>(async items =>
    {
      var entity = await items
        .Include(x => x.AccessGroup)
        .Where(x => x.Id == id && !x.IsDeleted)
        .FirstOrDefaultAsync();
      if (entity is null)
      {
        return null;
      }

      return new McpWorkDefinition(entity.Id, entity.Name, entity.Description, entity.AccessGroup?.Name);
    });
    return result;
  }

  public async Task<McpRpaParameter[]> ListParametersAsync()
  {
    // Unlike workflows and work definitions, there is no IsDeleted filter here, so every parameter
    // row is listed.
    var result = await _databaseFactory.QueryAsync<RpaParameter, McpRpaParameter[]>(async items =>
    {
      var rows = await items
        .Include(p => p.AccessGroup)
        .OrderBy(p => p.Id)
        .ToArrayAsync();
      return rows
        .Select(p =>
        {
          // Only the secret types (password, credential) are masked; every other type, including any
          // added to the enum later, is returned with its stored value in clear text.
          var isSecret = EVVIVIO.Master.Common.Constants.RpaParameters.SecretTypes.Contains(p.Type);
          // Type.ToString() yields the enum member name; for a secret type the value is always the
          // fixed ten-asterisk mask, even when the stored value is null or empty, so the caller
          // cannot tell whether a secret is set.
          return new McpRpaParameter(
            p.Id,
            p.Key,
            p.Description,
            p.Type.ToString(),
            isSecret ? "**********" : p.Value,
            p.AccessGroup?.Name);
        })
        .ToArray();
    });
    return result;
  }

  public async Task<McpWorkflowStatus?> GetLatestWorkflowStatusAsync(long workflowSchemaId)
  {
    var result = await _databaseFactory.QuerySingleAsync<WorkflowHistory, McpWorkflowStatus?>(async items =>
    {
      // "Latest" means the highest history Id, not the latest StartTime: with rows of Id 5 and Id
      // 9 for one schema, row 9 is returned even if row 5 started later. A schema with no history
      // and an unknown schema id both give null.
      var h = await items
        .Where(h => h.WorkflowSchemaId == workflowSchemaId)
        .OrderByDescending(h => h.Id)
        .FirstOrDefaultAsync();
      if (h is null)
      {
        return null;
      }

      return new McpWorkflowStatus(
        h.WorkflowSchemaId,
        h.Status.ToString(),
        h.StartTime,
        h.EndTime,
        h.Comment);
    });
    return result;
  }

  public async Task<McpWorkItemStatus?> GetLatestWorkItemStatusAsync(long workDefinitionId)
  {
    var result = await _databaseFactory.QuerySingleAsync<WorkItem, McpWorkItemStatus?>(async items =>
    {
      // Picks the work item with the highest Id for the definition. The returned record carries
      // that item's own Id, which can be passed to GetWorkItemStatusByIdAsync later.
      var p = await items
        .Where(p => p.WorkDefinitionId == workDefinitionId)
        .OrderByDescending(p => p.Id)
        .FirstOrDefaultAsync();
      if (p is null)
      {
        return null;
      }

      return new McpWorkItemStatus(
        p.Id,
        p.WorkDefinitionId,
        p.WorkStatus.ToString(),
        p.ExecutionStartTime,
        p.ExecutionEndTime,
        p.ExecutionResult);
    });
    return result;
  }

  public async Task<McpWorkItemStatus?> GetWorkItemStatusByIdAsync(long workItemId)
  {
    var result = await _databaseFactory.QuerySingleAsync<WorkItem, McpWorkItemStatus?>(async items =>
    {
      // A plain primary-key lookup with no deleted filter and no ordering; it gives null when no
      // work item has that id.
      var p = await items
        .Where(p => p.Id == workItemId)
        .FirstOrDefaultAsync();
      if (p is null)
      {
        return null;
      }

      return new McpWorkItemStatus(
        p.Id,
        p.WorkDefinitionId,
        p.WorkStatus.ToString(),
        p.ExecutionStartTime,
        p.ExecutionEndTime,
        p.ExecutionResult);
    });
    return result;
  }

  // --- DataQueue (Warteschlange) ---

  public async Task<McpDataQueue[]> ListDataQueuesAsync()
  {
    // Queues are not filtered for deletion; each is mapped with its timing, retry and SLA settings
    // and the access group name, which may be null.
    var result = await _databaseFactory.QueryAsync<DataQueue, McpDataQueue[]>(async queues =>
    {
      var rows = await queues
        .Include(q => q.AccessGroup)
        .OrderBy(q => q.Id)
        .ToArrayAsync();
      return rows
        .Select(q => new McpDataQueue(
          q.Id,
          q.Name,
          q.Description,
          q.MaxProcessingTime,
          q.MaxExecutionTime,
          q.UseRetries,
          q.MaxRetries,
          q.RetryDelay,
          q.SlaTotal,
          q.AccessGroup?.Name))
        .ToArray();
    });
    return result;
  }

  public async Task<McpDataQueue?> GetDataQueueByIdAsync(long id)
  {
    var result = await _databaseFactory.QuerySingleAsync<DataQueue, McpDataQueue?>(async queues =>
    {
      // Includes the access group like the list method, so both return the same mapping for a
      // queue.
      var q = await queues
        .Include(q => q.AccessGroup)
        .Where(q => q.Id == id)
        .FirstOrDefaultAsync();
      if (q is null)
      {
        return null;
      }

      return new McpDataQueue(
        q.Id,
        q.Name,
        q.Description,
        q.MaxProcessingTime,
        q.MaxExecutionTime,
        q.UseRetries,
        q.MaxRetries,
        q.RetryDelay,
        q.SlaTotal,
        q.AccessGroup?.Name);
    });
    return result;
  }

  // --- DataQueueItem (Datensatz in der Warteschlange) ---

  public async Task<McpDataQueueItem[]> ListDataQueueItemsByQueueAsync(long queueId)
  {
    var result = await _databaseFactory.QueryAsync<DataQueueItem, McpDataQueueItem[]>(async items =>
    {
      // Unlike the other list methods, the Select to an anonymous type runs before ToArrayAsync,
      // so only the listed columns are read. All items of the queue are returned in one array with
      // no paging, and an unknown queue id gives an empty array.
      var rows = await items
        .Where(x => x.DataQueueId == queueId)
        .OrderBy(x => x.Id)
        .Select(x => new
        {
          x.Id,
          x.DataQueueId,
          Status = x.Status.ToString(),
          x.CreationTime,
          x.ProcessStartTime,
          x.ProcessEndTime,
          x.Data,
          x.Priority,
          x.PostponeDate,
          x.DeadlineDate,
          x.Comment,
          x.Reference,
          ErrorType = x.ErrorType == null ? null : x.ErrorType.ToString(),
          x.ErrorComment,
          x.ErrorDetails,

          x.CurrentRetryNumber,
          x.LastRetryTime,
          x.InputData,
          x.OutputData,
          x.DurationTotal,
          x.DurationProcess,
          x.SlaTotal,
          x.SlaTotalFailed
        })
        .ToArrayAsync();
      // The constructor arguments are positional, so their order must match the McpDataQueueItem
      // record. A null ErrorType stays null because the projection tests for null before calling
      // ToString.
      return rows.Select(x => new McpDataQueueItem(
        x.Id,
        x.DataQueueId,
        x.Status,
        x.CreationTime,
        x.ProcessStartTime,
        x.ProcessEndTime,
        x.Data,
        x.Priority,
        x.PostponeDate,
        x.DeadlineDate,
        x.Comment,
        x.Reference,
        x.ErrorType,
        x.ErrorComment,
        x.ErrorDetails,
        x.CurrentRetryNumber,
        x.LastRetryTime,
        x.InputData,
        x.OutputData,
        x.DurationTotal,
        x.DurationProcess,
        x.SlaTotal,
        x.SlaTotalFailed)).ToArray();
    });
    return result;
  }

  public async Task<McpDataQueueItem?> GetDataQueueItemByIdAsync(long id)
  {
    var result = await _databaseFactory.QuerySingleAsync<DataQueueItem, McpDataQueueItem?>(async items =>
    {
      // Uses the same column projection as ListDataQueueItemsByQueueAsync; a field added to
      // McpDataQueueItem has to be added to both projections and both constructor calls.
      var queryable = items
        .Where(x => x.Id == id);
      var row = await queryable.Select(x => new
      {
        x.Id,
        x.DataQueueId,
        Status = x.Status.ToString(),
        x.CreationTime,
        x.ProcessStartTime,
        x.ProcessEndTime,
        x.Data,
        x.Priority,
        x.PostponeDate,
        x.DeadlineDate,
        x.Comment,
        x.Reference,
        ErrorType = x.ErrorType == null ? null : x.ErrorType.ToString(),
        x.ErrorComment,
        x.ErrorDetails,

        x.CurrentRetryNumber,
        x.LastRetryTime,
        x.InputData,
        x.OutputData,
        x.DurationTotal,
        x.DurationProcess,
        x.SlaTotal,
        x.SlaTotalFailed
      }).FirstOrDefaultAsync();
      // No queue item has this id; the lookup does not check which queue the item belongs to.
      if (row is null)
      {
        return null;
      }

      return new McpDataQueueItem(
        row.Id,
        row.DataQueueId,
        row.Status,
        row.CreationTime,
        row.ProcessStartTime,
        row.ProcessEndTime,
        row.Data,
        row.Priority,
        row.PostponeDate,
        row.DeadlineDate,
        row.Comment,
        row.Reference,
        row.ErrorType,
        row.ErrorComment,
        row.ErrorDetails,
        row.CurrentRetryNumber,
        row.LastRetryTime,
        row.InputData,
        row.OutputData,
        row.DurationTotal,
        row.DurationProcess,
        row.SlaTotal,
        row.SlaTotalFailed);
    });
    return result;
  }
}
