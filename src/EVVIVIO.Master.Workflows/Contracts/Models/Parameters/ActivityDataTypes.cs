namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

public enum ActivityDataTypes
{
    Undefined,
    String,
    Text,
    Number,
    Boolean,
    DateTimeOffset,
    SecureString,
}
