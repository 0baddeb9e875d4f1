using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// An agent of a host row, with what it is doing.
/// </summary>
public class HostFacadeListAgentItem
{
    public long Id { get; set; }

    public string Name { get; set; }

    public AgentAction? Action { get; set; }
}
