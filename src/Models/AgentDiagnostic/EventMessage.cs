/*
 * One event log entry, with time and type kept as text plus a numeric record number; the strings
 * default to empty.
 */
namespace Master.Models.AgentDiagnostic;

public sealed class EventMessage
{
    public string TimeGenerated { get; set; } = string.Empty;
    public string EventType { get; set; } = string.Empty;
    public string SourceName { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public uint RecordNumber { get; set; }
}
