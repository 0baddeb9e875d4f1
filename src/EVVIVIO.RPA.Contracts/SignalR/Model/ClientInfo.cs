namespace EVVIVIO.RPA.Contracts.SignalR.Model;

/// <summary>
/// What an agent or a host reports about the machine it runs on.
/// </summary>
public class ClientInfo
{
    public string? OperationSystem { get; set; }

    public string? ComputerName { get; set; }

    public string? MacAddress { get; set; }
}
