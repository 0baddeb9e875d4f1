using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// The licence file of the server, as it was uploaded (one row at most).
/// </summary>
public class MasterLicense : IEntity
{
    public long Id { get; set; }
    public string LicFile { get; set; } = string.Empty;
}
