using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

/// <summary>
/// A recorded long-running background process.
/// </summary>
public class BackgroundProcess : IEntity
{
    public long Id { get; set; }
    public BackgroundAction Action { get; set; }

    /// <summary>
    /// The settings of the process as JSON.
    /// </summary>
    public string Parameters { get; set; } = null!;
    public string Login { get; set; } = null!;
    public BackgroundProcessState State { get; set; }
}
