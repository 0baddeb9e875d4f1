/*
 * A process name paired with its working set size; the name defaults to empty.
 */
namespace Master.Models.AgentDiagnostic;

public sealed class Process
{
    public string Name { get; set; } = string.Empty;
    public double WorkingSetSize { get; set; }
}
