namespace EVVIVIO.Master.Workflows.Contracts.Models;

/// <summary>
/// Outcomes a port passes on. An inbound port takes both Success and Error, which is Completed.
/// </summary>
[Flags]
public enum PortOutcomes
{
    Undefined = 0,
    Success = 1,
    Error = 2,
    Completed = Success | Error,
    Cancelled = 4,
    OnEmail = 8,
    Failure = 16,
    Unexpected = 32,
    Never = 64,
}
