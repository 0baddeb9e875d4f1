namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host;

/// <summary>
/// The bearer token a host signs in to the host hub with, and the name it is known by.
/// </summary>
public class HostTokenModel
{
    public string Token { get; set; } = null!;

    public string Username { get; set; } = null!;
}
