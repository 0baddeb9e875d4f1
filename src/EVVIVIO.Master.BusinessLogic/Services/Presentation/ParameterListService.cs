/*
 * Manages RPA parameters: listing them, editing them with their per-agent values, and deleting
 * them when nothing uses them. Lists load every parameter the user may see into memory, blanking
 * secret values, then search, filter, sort and page that in-memory list. Create and update pass
 * every value through Store, which encrypts only non-empty secret values. Update and delete first
 * check, with the current user, that the parameter is visible, then load it with its agent values
 * and change both in one transaction.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// The RPA parameters the user may see, and their changes. The values of secrets (passwords and
/// credentials), common and per agent, are stored encrypted and never listed; an empty secret value
/// on change keeps the stored one.
/// </summary>
public class ParameterListService : IRpaParameterListService
{
    /// <summary>
    /// Sort keys sent by clients, in any case, mapped to row properties. "AccessGroup" sorts by the
    /// group's name.
    /// </summary>
    private static readonly Dictionary<string, string> Columns = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Key"] = "Key", ["Type"] = "Type", ["Value"] = "Value", ["Description"] = "Description",
        ["AccessGroup"] = "AccessGroup.Name", ["CreatedOn"] = "CreatedOn", ["ModifiedOn"] = "ModifiedOn",
    };

    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly ICredentialManager _credentialManager;

    public ParameterListService(IMasterDatabaseFactory database, IMasterUser user, ICredentialManager credentialManager)
    {
        _database = database;
        _user = user;
        _credentialManager = credentialManager;
    }

    /// <summary>
    /// Search, filter and sort work on the rows already in memory, then ToPageAsync cuts the page
    /// from them.
    /// </summary>
    public async Task<ListItemsResult<RpaParameterListItem>> ListAsync(RpaParameterListFilter? filters, ListSortingModel[] sorters, int skip, int take) =>
        await Query(await LoadRowsAsync(filters), filters, sorters).ToPageAsync(skip, take);

    /// <summary>
    /// Streams the same in-memory rows, filtered and sorted but not paged.
    /// </summary>
    public async IAsyncEnumerable<RpaParameterListItem> StreamAsync(RpaParameterListFilter? filters, ListSortingModel[] sorters)
    {
        foreach (var item in Query(await LoadRowsAsync(filters), filters, sorters))
        {
            yield return item;
        }
    }

    /// <summary>
    /// The parameter with its values per agent, as stored (secrets encrypted).
    /// </summary>
    public async Task<RpaParameterModelEdit> GetByIdAsync(long id)
    {
        // Only the agent values are included. Rows come back ordered by agent id, with secrets
        // still encrypted.
        var parameter = await _database.GetByIdAsync<RpaParameter>(id, q => q.Include(p => p.AgentParameter), _user) ?? throw NotFound(id);
        return new RpaParameterModelEdit
        {
            Id = parameter.Id,
            Key = parameter.Key,
            Description = parameter.Description,
            Type = parameter.Type,
            Value = parameter.Value,
            AccessGroupId = parameter.AccessGroupId,
            AgentParameterList = parameter.AgentParameter.OrderBy(a => a.AgentId)
                .Select(a => new AgentRpaParameterModel { AgentId = a.AgentId, ParameterId = a.RpaParameterId, Value = a.Value }).ToList(),
        };
    }

    public async Task<long> CreateAsync(RpaParameterModelCreate model)
    {
        // One flag covers the common value and every agent value, since they share the parameter's
        // type.
        var secret = RpaParameterService.IsSecret(model.Type);
        var parameter = new RpaParameter
        {
            Key = model.Key,
            Description = model.Description,
            Type = model.Type,
            Value = Store(model.Value, secret),
            AccessGroupId = model.AccessGroupId,
            CreatedOn = DateTime.UtcNow,
        };
        foreach (var agentValue in model.AgentParameterList)
        {
            parameter.AgentParameter.Add(new AgentParameter { AgentId = agentValue.AgentId, Value = Store(agentValue.Value, secret) });
        }

        await _database.RunInTransactionAsync(async unit =>
        {
            unit.Insert(parameter);
            await unit.CommitAsync();
        });
        return parameter.Id;
    }

    /// <exception cref="ItemNotFoundException">no such parameter for the user</exception>
    public async Task UpdateAsync(RpaParameterModelEdit model)
    {
        // Checked with the current user before the transaction, because the FindAsync inside is
        // not given the user.
        if (!await _database.HasAnyAsync<RpaParameter>(p => p.Id == model.Id, _user))
        {
            throw NotFound(model.Id);
        }

        var secret = RpaParameterService.IsSecret(model.Type);
        await _database.RunInTransactionAsync(async unit =>
        {
            var parameter = await unit.FindAsync<RpaParameter>(p => p.Id == model.Id, q => q.Include(p => p.AgentParameter)) ?? throw NotFound(model.Id);
            // A stored secret is kept only while the type stays the same secret type. For example,
            // a Password left unchanged with Value "" keeps the old ciphertext. Any type change
            // stores the new value through Store, so an empty value is saved empty.
            var keepSecrets = secret && parameter.Type == model.Type;
            parameter.Value = keepSecrets && string.IsNullOrEmpty(model.Value) ? parameter.Value : Store(model.Value, secret);
            // Built before any delete, keyed by agent, for matching incoming values. ToDictionary
            // throws if two stored rows share an AgentId.
            var stored = parameter.AgentParameter.ToDictionary(a => a.AgentId);
            // Agent values missing from the model are deleted. ToList copies them first, so the
            // loop does not walk the collection it changes.
            foreach (var old in parameter.AgentParameter.Where(a => model.AgentParameterList.All(m => m.AgentId != a.AgentId)).ToList())
            {
                unit.Delete(old);
            }

            foreach (var agentValue in model.AgentParameterList)
            {
                // An existing agent keeps its row and only its value changes. A new agent gets a
                // row added to the parameter.
                if (stored.TryGetValue(agentValue.AgentId, out var own))
                {
                    own.Value = keepSecrets && string.IsNullOrEmpty(agentValue.Value) ? own.Value : Store(agentValue.Value, secret);
                }
                else
                {
                    parameter.AgentParameter.Add(new AgentParameter { AgentId = agentValue.AgentId, Value = Store(agentValue.Value, secret) });
                }
            }

            parameter.Key = model.Key;
            parameter.Description = model.Description;
            parameter.Type = model.Type;
            parameter.AccessGroupId = model.AccessGroupId;
            parameter.ModifiedOn = DateTime.UtcNow;
            await unit.CommitAsync();
        });
    }

    /// <summary>
    /// Deletes the parameter and its values per agent; refused while work definitions use it.
    /// </summary>
    /// <exception cref="ReferencesFoundException">work definitions use the parameter</exception>
    public async Task DeleteAsync(long id)
    {
        if (!await _database.HasAnyAsync<RpaParameter>(p => p.Id == id, _user))
        {
            throw NotFound(id);
        }

        // Checked before the transaction opens. Any non-deleted work definition that uses the
        // parameter stops the delete.
        if ((await ListDependentWorksAsync(id)).Count > 0)
        {
            throw new ReferencesFoundException();
        }

        await _database.RunInTransactionAsync(async unit =>
        {
            var parameter = await unit.FindAsync<RpaParameter>(p => p.Id == id, q => q.Include(p => p.AgentParameter)) ?? throw NotFound(id);
            // Agent values are deleted one by one before the parameter, from a copied list, all
            // within the same commit.
            foreach (var agentValue in parameter.AgentParameter.ToList())
            {
                unit.Delete(agentValue);
            }

            unit.Delete(parameter);
            await unit.CommitAsync();
        });
    }

    /// <summary>
    /// Each non-deleted work definition that uses the parameter is listed once. Distinct merges
    /// repeated references, and the order is by name, then id.
    /// </summary>
    public Task<List<DependentWork>> ListDependentWorksAsync(long id) =>
        _database.QueryAsync<WorkDefinitionParameter, List<DependentWork>>(q => q
            .Where(p => p.RpaParameterId == id && !p.WorkDefinition.IsDeleted)
            .Select(p => new { p.WorkDefinitionId, p.WorkDefinition.Name })
            .Distinct()
            .OrderBy(w => w.Name).ThenBy(w => w.WorkDefinitionId)
            .Select(w => new DependentWork { WorkDefinitionId = w.WorkDefinitionId, Name = w.Name })
            .ToListAsync());

    /// <summary>
    /// The workflows whose parameters take the parameter's value.
    /// </summary>
    public Task<Dictionary<long, string>> ListDependentProcessesAsync(long id) =>
        WorkflowReferences.ListAsync(_database, id, ParameterSourceTypes.RpaParameter);

    /// <summary>
    /// Filtering on "AccessGroup" compares the group id here, while sorting on it uses the name
    /// from Columns. "Key" is the default order.
    /// </summary>
    private static IQueryable<RpaParameterListItem> Query(List<RpaParameterListItem> rows, ListFilterBase? filters, ListSortingModel[] sorters) =>
        rows.AsQueryable().SearchAll(filters)
            .Filter(filters, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["AccessGroup"] = "AccessGroup.Id" })
            .Sort(sorters, Columns, "Key");

    /// <summary>
    /// The parameters the user may see (of the access groups of the quick filter when it is set);
    /// a secret shows no value.
    /// </summary>
    private async Task<List<RpaParameterListItem>> LoadRowsAsync(ListFilterBase? filters)
    {
        // Quick-filter group ids narrow the query in the database. An empty list means no
        // narrowing, and when ids are given, parameters without a group drop out.
        var groupIds = filters.FastIds(FilterElements.AccessGroup);
        var parameters = await _database.QueryAsync<RpaParameter>(q => q
            .Where(p => groupIds.Count == 0 || (p.AccessGroupId != null && groupIds.Contains(p.AccessGroupId.Value)))
            .ToListAsync(), q => q.Include(p => p.AccessGroup), _user);
        return parameters.Select(p => new RpaParameterListItem
        {
            Id = p.Id,
            Key = p.Key,
            Type = p.Type,
            Value = RpaParameterService.IsSecret(p.Type) ? null! : p.Value!,
            Description = p.Description!,
            AccessGroup = new IdNameItem(p.AccessGroupId, p.AccessGroup?.Name!),
            CreatedOn = p.CreatedOn,
            ModifiedOn = p.ModifiedOn,
        }).ToList();
    }

    /// <summary>
    /// Encrypts only a non-empty secret value. Null or "" is returned as is, and any value that is
    /// not secret is stored as plain text.
    /// </summary>
    private string? Store(string? value, bool secret) => secret && !string.IsNullOrEmpty(value) ? _credentialManager.EncryptData(value) : value;

    private static ItemNotFoundException NotFound(long id) => new($"RPA parameter {id} not found");
}
