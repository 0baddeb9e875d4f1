using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class EmployeeCard : IEntity
{
    public long Id { get; set; }
    public string UserId { get; set; } = null!;
}
