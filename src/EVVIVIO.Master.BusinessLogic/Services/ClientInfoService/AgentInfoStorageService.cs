using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.RPA.Contracts.SignalR.Model;

namespace EVVIVIO.Master.BusinessLogic.Services.ClientInfoService;

/// <summary>
/// Keeps what an agent reports about its machine in <see cref="Agent.ClientInfo"/>, as
/// "Name: value" pairs like the agent hub's other report.
/// </summary>
public class AgentInfoStorageService : IAgentInfoStorageService
{
    private readonly IMasterDatabaseFactory _database;

    public AgentInfoStorageService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    /// <exception cref="ItemNotFoundException">no agent has the id</exception>
    public Task UpdateClientInfoAsync(long agentId, ClientInfo clientInfo) => _database.RunInTransactionAsync(async db =>
    {
        var agent = await db.FindAsync<Agent>(a => a.Id == agentId) ?? throw new ItemNotFoundException($"Agent {agentId} not found");
        agent.ClientInfo = Format(clientInfo);
        await db.CommitAsync();
    });

    /// <summary>
    /// The reported values that are not blank, e.g. "OperationSystem: Windows 11, ComputerName: PC1".
    /// </summary>
    internal static string Format(ClientInfo clientInfo) => string.Join(", ", new[]
        {
            (nameof(ClientInfo.OperationSystem), clientInfo.OperationSystem),
            (nameof(ClientInfo.ComputerName), clientInfo.ComputerName),
            (nameof(ClientInfo.MacAddress), clientInfo.MacAddress),
        }
        .Where(p => !string.IsNullOrWhiteSpace(p.Item2)).Select(p => $"{p.Item1}: {p.Item2}"));
}
