namespace EVVIVIO.Master.Workflows.Contracts.Models;

/// <summary>
/// What an activity type offers the designer: its parameters and results, and its block's ports.
/// </summary>
public class ActivityDefinition
{
    public string UniqueName { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public ActivityInterface ActivityInterface { get; set; }
    public BlockInterface BlockInterface { get; set; }
}
