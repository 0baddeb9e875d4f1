/*
 * Minimal user record holding only a Guid id, outside IEntity's long ids.
 */
namespace EVVIVIO.Master.Common.Models.Entities;

public class User
{
    public Guid Id { get; set; }
}
