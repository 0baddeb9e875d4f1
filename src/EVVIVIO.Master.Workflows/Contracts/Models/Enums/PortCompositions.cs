namespace EVVIVIO.Master.Workflows.Contracts.Models.Enums;

public enum PortCompositions
{
    Undefined,
    XOR,
    OR,
    Conditional,
    MultiResultsTransitions,
}
