/*
 * An empty record with no members, so it carries no data.
 */
namespace Master.ViewModels.Hosts;

public record HostAgentViewModel
{
    
}
