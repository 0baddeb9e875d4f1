namespace EVVIVIO.Master.Common.ViewModels.Abstractions;

/// <summary>
/// A form model where the user picks an access group; a create page preselects the group of the
/// user's global access group filter.
/// </summary>
public interface IHasAccessGroupChoice
{
    long? AccessGroupId { get; set; }
}
