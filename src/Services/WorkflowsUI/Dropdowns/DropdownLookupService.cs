/*
 * Turns a dropdown data source descriptor into a list of dropdown entries. Depending on the
 * source, the entries come from the diagram service, the current user's access groups, database
 * entities, enum values, mail folders or a shared parameter buffer. FetchDropdownValuesAsync picks
 * the branch by the type of the source. Database lookups go through QueryEntriesFromDbAsync, which
 * logs any failure and returns an empty list, and enum lookups go through QueryEntriesFromEnum.
 * WorkflowParametersBuffer holds the parameters read by the WorkflowParameter source, which yields
 * nothing until Update has filled the buffer.
 */
using System.Collections.Immutable;
using System.Linq.Expressions;
using Master.Services.WorkflowsUI.Diagram;
using Master.Store.WorkflowCanvasUseCase.Models.ParameterDefinitions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Services.WorkflowsUI.Dropdowns;

public class DropdownLookupService : IDropdownLookupService
{
    private readonly IMasterDatabaseFactory _masterDatabaseFactory;
    private readonly IWorkflowDiagramService _workflowService;
    private readonly IEmailMonitoringService _emailMonitoringService;
    private readonly ILogger<DropdownLookupService> _logger;
    private readonly IMasterUser _user;
    /// <summary>
    /// Read here only by the WorkflowParameter branch, through QueryEntriesFromParameters.
    /// </summary>
    private readonly WorkflowParametersBuffer _parametersCache;

    public DropdownLookupService(
        IMasterDatabaseFactory masterDatabaseFactory,
        IWorkflowDiagramService workflowService,
        IEmailMonitoringService emailMonitoringService,
        ILogger<DropdownLookupService> logger,
        IMasterUser user,
        WorkflowParametersBuffer parametersCache
        )
    {
        _masterDatabaseFactory = masterDatabaseFactory;
        _workflowService = workflowService;
        _emailMonitoringService = emailMonitoringService;
        _logger = logger;
        _user = user;
        _parametersCache = parametersCache;
    }

    /// <summary>
    /// Returns a new list on each call. addSourceName affects only the BlockResults and
    /// RpaParameter sources, activitiyDefinitions is used only by BlockResults, and
    /// cancellationToken reaches only the database and mail folder lookups.
    /// </summary>
    public async Task<List<DropdownEntry>> FetchDropdownValuesAsync(
        DropdownDataLookupSource source,
        bool addSourceName,
        Dictionary<string, ActivityDefinition> activitiyDefinitions,
        CancellationToken cancellationToken
        )
    {
        // Source variants are matched by type. A variant with no case here throws
        // ArgumentOutOfRangeException instead of returning an empty list.
        switch (source)
        {
            case DropdownDataLookupSource.Activities activities:
            {
                List<DropdownEntry.GuidTitle> queryResult = _workflowService.GetSpecifiedBlockTypePairs(activities.UniqueName);

                // The loop upcasts each GuidTitle into a List<DropdownEntry>, because a
                // List<GuidTitle> cannot be returned as a List<DropdownEntry>. The enum and
                // parameter branches below copy their lists the same way.
                var returnCollection = new List<DropdownEntry>(queryResult.Count);
                foreach (DropdownEntry.GuidTitle dropdownEntry in queryResult)
                {
                    returnCollection.Add(dropdownEntry);
                }

                return returnCollection;
            }

            case DropdownDataLookupSource.BlockResults blocks:
            {
                // A missing StartActivityGuid is passed on as Guid.Empty. With addSourceName true,
                // "Block" is passed as the qualifier; otherwise an empty string is passed.
                List<DropdownEntry.GuidQualifiedTitle> results = _workflowService.GetActivityResultsPairs(
                    blocks.StartActivityGuid ?? Guid.Empty,
                    addSourceName ? "Block" : string.Empty,
                    activitiyDefinitions);

                var returnCollection = new List<DropdownEntry>(results.Count);
                foreach (DropdownEntry.GuidQualifiedTitle result in results)
                {
                    returnCollection.Add(result);
                }

                return returnCollection;
            }

            case DropdownDataLookupSource.AccessGroups groups:
            {
                Dictionary<long, string> groupsValues;
                // A user who lacks permission to set access groups gets an empty list rather than
                // an error. Otherwise every group available to that user is listed under its long
                // id.
                bool availableAccessGroups = await _user.CanSetAccessGroupsAsync(groups.Permission);
                if (availableAccessGroups)
                {
                    Dictionary<long, string> accessGroups = await _user.ListAvailableGroupsAsync();
                    groupsValues = accessGroups;
                }
                else
                {
                    groupsValues = [];
                }

                // The cast to the base DropdownEntry lets ToList produce the List<DropdownEntry>
                // return type directly.
                List<DropdownEntry> groupsEntries =
                    groupsValues
                        .Select(g => (DropdownEntry)new DropdownEntry.IdTitle(g.Key, g.Value))
                        .ToList();

                return groupsEntries;
            }

            case DropdownDataLookupSource.WorkQueues:
                // The work queue whose Id is 1 is always left out of this list.
                return await QueryEntriesFromDbAsync<WorkQueue>(
                    g => new DropdownEntry.IdTitle(g.Id, g.Name),
                    cancellationToken,
                    x => x.Id != 1);

            case DropdownDataLookupSource.WorkDefinitions:
                return await QueryEntriesFromDbAsync<WorkDefinition>(
                    g => new DropdownEntry.IdTitle(g.Id, g.Name),
                    cancellationToken);

            case DropdownDataLookupSource.RpaParameter:
                return await QueryEntriesFromDbAsync<RpaParameter>(
                    g =>
                    {
                        long id = g.Id;
                        // With addSourceName true, a key such as Amount is shown as "Data.Amount";
                        // otherwise the bare key is shown. The id is always the entity's database
                        // Id.
                        string name = addSourceName ? $"{string.Join(".", ["Data", g.Key])}" : g.Key;
                        return new DropdownEntry.IdTitle(id, name);
                    },
                    cancellationToken);

            case DropdownDataLookupSource.QueueItemPriority:
            {
                // Enum sources are built synchronously. Titles are the member names, and
                // QueryEntriesFromEnum drops the member named Undefined.
                List<DropdownEntry.IdTitle> queryResult = QueryEntriesFromEnum<QueueItemPriority>(x => x.ToString());

                var returnCollection = new List<DropdownEntry>(queryResult.Count);
                foreach (DropdownEntry.IdTitle dropdownEntry in queryResult)
                {
                    returnCollection.Add(dropdownEntry);
                }

                return returnCollection;
            }

            case DropdownDataLookupSource.HttpRequestMethod:
            {
                List<DropdownEntry.IdTitle> queryResult =
                    QueryEntriesFromEnum<HttpRequestMethod>(e => e.ToString());

                var returnCollection = new List<DropdownEntry>(queryResult.Count);
                foreach (DropdownEntry.IdTitle dropdownEntry in queryResult)
                {
                    returnCollection.Add(dropdownEntry);
                }

                return returnCollection;
            }

            case DropdownDataLookupSource.HttpRequestContentType:
            {
                List<DropdownEntry.IdTitle> queryResult =
                    QueryEntriesFromEnum<HttpRequestContentType>(HttpRequestConfig.GetContentTypeString);

                var returnCollection = new List<DropdownEntry>(queryResult.Count);
                foreach (DropdownEntry.IdTitle dropdownEntry in queryResult)
                {
                    returnCollection.Add(dropdownEntry);
                }

                return returnCollection;
            }

            case DropdownDataLookupSource.DataQueues:
                return await QueryEntriesFromDbAsync<DataQueue>(
                    g => new DropdownEntry.IdTitle(g.Id, g.Name),
                    cancellationToken);

            case DropdownDataLookupSource.QueueItemStatusProcessing:
            {
                List<DropdownEntry.IdTitle> queryResult = QueryEntriesFromEnum<QueueItemStatusProcessing>(e => e.ToString());

                var returnCollection = new List<DropdownEntry>(queryResult.Count);
                foreach (DropdownEntry.IdTitle dropdownEntry in queryResult)
                {
                    returnCollection.Add(dropdownEntry);
                }

                return returnCollection;
            }

            case DropdownDataLookupSource.EmailFilter:
            {
                List<DropdownEntry.IdTitle> fields = QueryEntriesFromEnum<EmailFilterConditions>(e => e.ToString());

                var returnCollection = new List<DropdownEntry>(fields.Count);
                foreach (DropdownEntry.IdTitle dropdownEntry in fields)
                {
                    returnCollection.Add(dropdownEntry);
                }

                return returnCollection;
            }

            case DropdownDataLookupSource.ScheduleDefinitions:
                // Only schedule definitions whose mode is CronTable are offered.
                return await QueryEntriesFromDbAsync<ScheduleDefinition>(
                    g => new DropdownEntry.IdTitle(g.Id, g.Name),
                    cancellationToken,
                    x => x.ScheduleMode == ScheduleMode.CronTable);

            case DropdownDataLookupSource.PostServerFolders folders:
            {
                // Each folder string serves as both id and title. Unlike the database lookups,
                // exceptions from the mail service are not caught in this method.
                var postServerFolders = await _emailMonitoringService.GetMailFolderHierarchyAsync(folders.MailAccountId, cancellationToken);

                return postServerFolders.Select(f => (DropdownEntry)new DropdownEntry.StringIdTitle(f, f)).ToList();
            }

            case DropdownDataLookupSource.WorkflowParameter:
            {
                // Reads whatever the parameter buffer holds at this moment, so the result reflects
                // the most recent Update or Clear.
                List<DropdownEntry.GuidTitle> queryResult = QueryEntriesFromParameters();

                var returnCollection = new List<DropdownEntry>(queryResult.Count);
                foreach (DropdownEntry.GuidTitle dropdownEntry in queryResult)
                {
                    returnCollection.Add(dropdownEntry);
                }

                return returnCollection;
            }

            case DropdownDataLookupSource.MailAccounts:
                // A non-default account qualifies if its authentication type is anything other
                // than Standard. A Standard account qualifies only if it has at least two protocol
                // entries.
                return await QueryEntriesFromDbAsync<MailAccountSettings>(
                    g => new DropdownEntry.IdTitle(g.Id, g.Name),
                    cancellationToken,
                    x => !x.IsDefault
                            && (x.AuthenticationType != MailAuthenticationTypes.Standard
                            || x.Protocols.Count >= 2)
                );

            case DropdownDataLookupSource.SmtpMailAccounts:
                // Same filter, but a Standard account needs an SMTP protocol entry. For example, a
                // Standard account with only an IMAP entry is excluded here but included for
                // ImapMailAccounts.
                return await QueryEntriesFromDbAsync<MailAccountSettings>(
                    g => new DropdownEntry.IdTitle(g.Id, g.Name),
                    cancellationToken,
                    x => !x.IsDefault
                            && (x.AuthenticationType != MailAuthenticationTypes.Standard
                            || x.Protocols.Any(p => p.Protocol == MailProtocols.Smtp))
                );

            case DropdownDataLookupSource.ImapMailAccounts:
                return await QueryEntriesFromDbAsync<MailAccountSettings>(
                    g => new DropdownEntry.IdTitle(g.Id, g.Name),
                    cancellationToken,
                    x => !x.IsDefault
                            && (x.AuthenticationType != MailAuthenticationTypes.Standard
                            || x.Protocols.Any(p => p.Protocol == MailProtocols.Imap))
                );

            case DropdownDataLookupSource.Undefined:
            case DropdownDataLookupSource.Empty:
                // Special case. Avoid fetching any values, just return empty values array.
                return [];

            default:
                throw new ArgumentOutOfRangeException(nameof(source));
        }

    }

    /// <summary>
    /// Loads every matching entity into memory through the database factory and then maps it with
    /// entrySelector. Because the mapping runs after loading, the selector can be any delegate and
    /// does not need to be translatable by Entity Framework. A null predicate means no filter. Any
    /// exception, including cancellation of the token, is logged and turned into an empty list, so
    /// callers cannot tell a failure from an empty table.
    /// </summary>
    private async Task<List<DropdownEntry>> QueryEntriesFromDbAsync<TEntity>(
        Func<TEntity, DropdownEntry> entrySelector,
        CancellationToken cancellationToken,
        Expression<Func<TEntity, bool>>? predicate = null
    ) where TEntity : class, IEntity
    {
        try
        {
            // Where runs inside the query so that Entity Framework translates the predicate;
            // Select runs on the loaded list.
            var queryResult = (await _masterDatabaseFactory.QueryAsync<TEntity, List<TEntity>>(async query =>
                await query.Where(predicate ?? (x => true)).ToListAsync(cancellationToken)
             )).Select(entrySelector);

            return queryResult.ToList();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred during DropdownLookup data quering");
            return [];
        }
    }

    /// <summary>
    /// Lists every defined value except the one whose name is Undefined. That check compares the
    /// member name, not the selector's title. Each id comes from Convert.ToInt64, so a member High
    /// = 2 becomes IdTitle(2, selector(High)).
    /// </summary>
    private static List<DropdownEntry.IdTitle> QueryEntriesFromEnum<TEnum>(Func<TEnum, string> selector) where TEnum : Enum
        => Enum.GetValues(typeof(TEnum)).OfType<TEnum>()
            .Where(v => v.ToString() != nameof(IMasterEnum.Undefined))
            .Select(v => new DropdownEntry.IdTitle(Convert.ToInt64(v), selector(v))).ToList();

    /// <summary>
    /// When a parameter's Name is null, its Guid as text is used as the title, so no entry has a
    /// null title.
    /// </summary>
    private List<DropdownEntry.GuidTitle> QueryEntriesFromParameters()
    {
        var target = _parametersCache.List();

        var mappedResult = target
            .Select(v => new DropdownEntry.GuidTitle(v.Id, v.Name ?? v.Id.ToString()))
            .ToList();

        return mappedResult;
    }
}

/// <summary>
/// Holds the latest parameter list as an immutable snapshot. Update copies the caller's list, and
/// List hands out a fresh mutable copy, so later edits on either side never reach the buffer. Each
/// change swaps the whole reference in a single assignment, so a reader sees either the old
/// snapshot or the new one.
/// </summary>
public class WorkflowParametersBuffer
{
    private ImmutableList<WorkflowParameterState> _parameters = [];

    public void Update(List<WorkflowParameterState> parameters)
    {
        // A null list makes ToImmutableList throw ArgumentNullException. An empty list empties the
        // buffer, just as Clear does.
        _parameters = parameters.ToImmutableList();
    }

    public List<WorkflowParameterState> List()
    {
        return _parameters.ToList();
    }

    public void Clear()
    {
        // After this, the WorkflowParameter dropdown returns no entries until the next Update.
        _parameters = [];
    }
}
