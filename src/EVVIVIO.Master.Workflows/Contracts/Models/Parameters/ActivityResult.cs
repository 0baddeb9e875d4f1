namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

public record ActivityResult(string Name, ActivityDataTypes Type, string Value = null);
