namespace EVVIVIO.Master.Common.Models.Interfaces;

/// <summary>
/// A record that belongs to an access group (or to none).
/// </summary>
public interface IRestrictedEntity
{
    long? AccessGroupId { get; set; }
}
