namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.HostAgents;

/// <summary>
/// What a host needs to start one of its agents: the agent's machine key and its sign-in
/// credentials (the password decrypted).
/// </summary>
public class AgentInfoModel
{
    public Guid Key { get; set; }

    public string? Login { get; set; }

    public string? Password { get; set; }
}
