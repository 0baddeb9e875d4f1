/*
 * Contract for entities keyed by a settable long id.
 */
namespace EVVIVIO.Master.Common.Models.Interfaces;

public interface IEntity
{
    long Id { get; set; }
}
