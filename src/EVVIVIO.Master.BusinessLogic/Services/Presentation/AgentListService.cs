/*
 * Lists, reads, creates, updates and soft-deletes agents. Lists and streams share AgentQuery.
 * Reads and visibility checks pass the current user to the database factory. Update and delete
 * first confirm that the user can see the agent, then reload and change it inside a transaction.
 * Agent groups are looked up by id within that same transaction, and an unknown id aborts it with
 * RelatedEntityNotExistsException. The agent's details live in a separate DetailedAgent, created
 * when missing.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services.Presentation;

/// <summary>
/// Agents of the agent screens: the list the user's access groups allow, and their editing.
/// </summary>
public class AgentListService : IAgentListService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;

    public AgentListService(IMasterDatabaseFactory database, IMasterUser user)
    {
        _database = database;
        _user = user;
    }

    public async Task<ListItemsResult<AgentListItem>> ListAsync(AgentListFilter? filter, IEnumerable<ListSortingModel>? sorters, int skip, int take)
    {
        var (agents, total) = await AgentQuery.ListAsync(_database, _user, filter, sorters, skip, take);
        return new ListItemsResult<AgentListItem> { Items = agents.Select(ToItem).ToList(), Total = total };
    }

    public async IAsyncEnumerable<AgentListItem> StreamAsync(AgentListFilter? filter, IEnumerable<ListSortingModel>? sorters)
    {
        await foreach (var agent in AgentQuery.StreamAsync(_database, _user, filter, sorters))
        {
            yield return ToItem(agent);
        }
    }

    public async Task<AgentModelEdit> GetByIdAsync(long id, bool detailed = false)
    {
        // The user is passed to the query, so an agent the user cannot see fails just like a
        // missing or deleted one.
        var agent = await _database.QuerySingleAsync<Agent>(q => q.FirstOrDefaultAsync(a => a.Id == id && !a.IsDeleted),
                        q => q.Include(a => a.Detailed).Include(a => a.AgentGroups), _user)
                    ?? throw new ItemNotFoundException($"Agent {id} not found");
        return new AgentModelEdit
        {
            Id = agent.Id,
            Name = agent.Name,
            Key = agent.Key,
            Description = agent.Detailed?.Description,
            HostId = agent.HostId,
            AccessGroupId = agent.AccessGroupId,
            AgentGroupIds = agent.AgentGroups.Select(g => g.Id).ToList(),
            WithCredential = agent.Detailed?.WithCredential ?? false,
            Login = agent.Detailed?.Login,
            // The encrypted password leaves the service only when the details are asked for.
            Password = detailed ? agent.Detailed?.Password : null,
            NotificationEmail = agent.Detailed?.NotificationEmail,
            NotificationStatuses = agent.Detailed?.NotificationStatuses,
            ScreenWidth = agent.Detailed?.ScreenWidth,
            ScreenHeight = agent.Detailed?.ScreenHeight,
        };
    }

    public Task<Agent?> GetByKeyAsync(Guid key) =>
        _database.QuerySingleAsync<Agent>(q => q.FirstOrDefaultAsync(a => a.Key == key && !a.IsDeleted), q => q.Include(a => a.Detailed));

    public async Task<long?> CreateAsync(AgentModelNew model)
    {
        var agent = new Agent
        {
            Name = model.Name,
            Key = model.Key == Guid.Empty ? Guid.NewGuid() : model.Key,
            HostId = model.HostId,
            AccessGroupId = model.AccessGroupId,
            CreatedOn = DateTime.UtcNow,
            Detailed = new DetailedAgent
            {
                Description = model.Description,
                WithCredential = model.WithCredential,
                Login = model.WithCredential ? model.Login : null,
                Password = model.WithCredential ? model.Password : null,
                NotificationEmail = model.NotificationEmail,
                NotificationStatuses = model.NotificationStatuses,
                ScreenWidth = model.ScreenWidth,
                ScreenHeight = model.ScreenHeight,
            },
        };
        await _database.RunInTransactionAsync(async db =>
        {
            // Groups are resolved before the insert, so an unknown group id aborts the transaction
            // before the agent is added.
            await SetGroupsAsync(db, agent, model.AgentGroupIds);
            db.Insert(agent);
            await db.CommitAsync();
        });
        // The id is read after the transaction has committed the new row.
        return agent.Id;
    }

    public async Task UpdateAsync(AgentModelEdit model)
    {
        // Visibility is checked against the user first, because the lookup inside the transaction
        // does not pass the user.
        await EnsureVisibleAsync(model.Id);
        await _database.RunInTransactionAsync(async db =>
        {
            var agent = await db.FindAsync<Agent>(a => a.Id == model.Id && !a.IsDeleted,
                            q => q.Include(a => a.Detailed).Include(a => a.AgentGroups))
                        ?? throw new ItemNotFoundException($"Agent {model.Id} not found");
            agent.Name = model.Name;
            // An empty key leaves the stored key unchanged.
            if (model.Key != Guid.Empty)
            {
                agent.Key = model.Key;
            }

            agent.HostId = model.HostId;
            agent.AccessGroupId = model.AccessGroupId;
            agent.ModifiedOn = DateTime.UtcNow;
            // Agents stored without details get a new details record here.
            var details = agent.Detailed ??= new DetailedAgent();
            details.Description = model.Description;
            details.WithCredential = model.WithCredential;
            details.Login = model.WithCredential ? model.Login : null;
            // A null password keeps the stored one, unless the agent no longer has credentials.
            details.Password = !model.WithCredential ? null : model.Password ?? details.Password;
            details.NotificationEmail = model.NotificationEmail;
            details.NotificationStatuses = model.NotificationStatuses;
            details.ScreenWidth = model.ScreenWidth;
            details.ScreenHeight = model.ScreenHeight;
            // Clearing first and then re-adding makes the groups exactly the given ids. A null
            // list leaves the agent with no groups.
            agent.AgentGroups.Clear();
            await SetGroupsAsync(db, agent, model.AgentGroupIds);
            await db.CommitAsync();
        });
    }

    /// <summary>
    /// Marks the agent deleted; refused while it runs a work item.
    /// </summary>
    public async Task DeleteByIdAsync(long id)
    {
        await EnsureVisibleAsync(id);
        await _database.RunInTransactionAsync(async db =>
        {
            var agent = await db.FindAsync<Agent>(a => a.Id == id && !a.IsDeleted, q => q.Include(a => a.AgentGroups))
                        ?? throw new ItemNotFoundException($"Agent {id} not found");
            // A busy agent cannot be deleted. The exception names the agent and its current work
            // item.
            if (agent.IsBusy)
            {
                throw new AgentIsInUseException($"Agent {agent.Name} runs work item {agent.CurrentWorkItemId}");
            }

            // The row stays but is marked deleted, which every query here filters out. Its group
            // links are removed.
            agent.IsDeleted = true;
            agent.ModifiedOn = DateTime.UtcNow;
            agent.AgentGroups.Clear();
            await db.CommitAsync();
        });
    }

    private async Task EnsureVisibleAsync(long id)
    {
        // This is the same user-scoped check that reads use. A deleted or hidden agent reports not
        // found.
        if (!await _database.HasAnyAsync<Agent>(a => a.Id == id && !a.IsDeleted, _user))
        {
            throw new ItemNotFoundException($"Agent {id} not found");
        }
    }

    private static async Task SetGroupsAsync(IMasterUnitOfWork db, Agent agent, IEnumerable<long>? groupIds)
    {
        // Distinct keeps an id listed twice from adding the same group twice, and null means no
        // groups.
        foreach (var groupId in (groupIds ?? []).Distinct())
        {
            agent.AgentGroups.Add(await db.FindAsync<AgentGroup>(g => g.Id == groupId)
                                  ?? throw new RelatedEntityNotExistsException($"Agent group {groupId} not found"));
        }
    }

    private static AgentListItem ToItem(Agent agent) => new()
    {
        Id = agent.Id,
        Agent = agent.ToAgentItem(),
        Host = agent.Host == null ? null! : new IdNameItem(agent.Host.Id, agent.Host.Name),
        Description = agent.Detailed?.Description!,
        AgentGroups = agent.ToGroupInfos(),
        CreatedOn = agent.CreatedOn,
        ModifiedOn = agent.ModifiedOn,
    };
}
