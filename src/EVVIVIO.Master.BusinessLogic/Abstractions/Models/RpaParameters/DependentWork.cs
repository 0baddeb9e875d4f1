namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;

/// <summary>
/// A work definition that uses an RPA parameter.
/// </summary>
public class DependentWork
{
    public long WorkDefinitionId { get; set; }

    public string Name { get; set; }
}
