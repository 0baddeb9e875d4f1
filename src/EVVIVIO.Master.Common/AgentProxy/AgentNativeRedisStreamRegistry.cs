using EVVIVIO.Master.Common.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;

namespace EVVIVIO.Master.Common.AgentProxy;

/// <summary>
/// The stream registry of a cluster: which node holds an agent's stream is kept in Redis, under
/// this node's id.
/// </summary>
public sealed class AgentNativeRedisStreamRegistry(
    IConnectionMultiplexer redis,
    string nodeId,
    IConfiguration configuration,
    ILoggerFactory loggerFactory,
    StreamingOptions options) : IStreamRegistry
{
    private readonly IConnectionMultiplexer _redis = redis;
    private readonly ILogger _logger = loggerFactory.CreateLogger<AgentNativeRedisStreamRegistry>();

    public string NodeId { get; } = nodeId;

    public string? RtspAddress { get; } = configuration["Streaming:AgentsRtsp"];

    public StreamingOptions Options { get; } = options;
}
