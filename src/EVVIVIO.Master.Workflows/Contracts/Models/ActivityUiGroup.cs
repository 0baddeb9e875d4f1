namespace EVVIVIO.Master.Workflows.Contracts.Models;

public enum ActivityUiGroup
{
    Undefined,
    Unknown,
    Common,
    Queue,
    Bot,
    Gateways,
    Logic,
    Calculations,
    Data,
    Artifacts,
    Notifications,
    Documentation,
    Other,
}
