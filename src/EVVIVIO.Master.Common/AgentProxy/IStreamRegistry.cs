namespace EVVIVIO.Master.Common.AgentProxy;

/// <summary>
/// The registry of the agents' screen streams, registered when agent monitoring is on. Its members
/// come with the code that streams.
/// </summary>
public interface IStreamRegistry
{
}
