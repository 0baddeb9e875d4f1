namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

public enum ComparisonOperators
{
    None,
    Equal,
    EqualTo,
    NotEqual,
    DoesNotEqual,
    Contains,
    NotContain,
    StartsWith,
    EndsWith,
    GreaterThan,
    MoreThan,
    LessThan,
}
