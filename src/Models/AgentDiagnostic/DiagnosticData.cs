/*
 * Holds one diagnostic snapshot: memory use as text, a list of processes, and system and
 * application event log entries. The lists start null.
 */
namespace Master.Models.AgentDiagnostic;

public sealed class DiagnosticData
{
    public string AllocatedMemoryPercent { get; set; } = string.Empty;
    public List<Process> TopConsumingProcesses { get; set; }
    public List<EventMessage> LastMessagesFromSystemEventLog { get; set; }
    public List<EventMessage> LastMessagesFromApplicationEventLog { get; set; }
}
