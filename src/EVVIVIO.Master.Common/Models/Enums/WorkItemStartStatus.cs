using System.ComponentModel;

namespace EVVIVIO.Master.Common.Models.Enums;

/// <summary>
/// Outcome of starting a work item; each member's description is shown to the user.
/// </summary>
public enum WorkItemStartStatus
{
    [Description("The work item was queued to run")]
    Queued,

    [Description("The work definition was not found")]
    WorkDefinitionNotFound,

    [Description("The work definition has no work queue")]
    NoWorkQueue,

    [Description("The work queue has no valid robot licence")]
    NoValidLicense,

    [Description("No agent may run the work definition")]
    NoAgents,
}
