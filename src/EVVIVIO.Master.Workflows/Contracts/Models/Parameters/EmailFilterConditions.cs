namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

public enum EmailFilterConditions
{
    None,
    From,
    ReceivedOnOrAfter,
    ReceivedBefore,
}
