/*
 * Entity for a named dependency author, linked to versions through DependencyVersionAuthor.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class DependencyAuthor : IEntity
{
    public long Id { get; set; }
    public string Name { get; set; } = null!;
}
