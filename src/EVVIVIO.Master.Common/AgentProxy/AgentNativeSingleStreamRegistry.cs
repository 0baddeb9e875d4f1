using EVVIVIO.Master.Common.Configuration;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.Common.AgentProxy;

/// <summary>
/// The stream registry of a single node: streams are kept in this process.
/// </summary>
public sealed class AgentNativeSingleStreamRegistry(string? rtspAddress, ILoggerFactory loggerFactory, StreamingOptions options) : IStreamRegistry
{
    private readonly ILogger _logger = loggerFactory.CreateLogger<AgentNativeSingleStreamRegistry>();

    /// <summary>
    /// The RTSP server the agents stream to; empty when they stream to this node directly.
    /// </summary>
    public string? RtspAddress { get; } = rtspAddress;

    public StreamingOptions Options { get; } = options;
}
