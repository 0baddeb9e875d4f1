using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class EmployeeCard : IEntity
{
    public long Id { get; set; }
    /// <summary>
    /// The id of the user account the card belongs to.
    /// </summary>
    public string IdentityUserId { get; set; } = null!;
    public string? EmployeeId { get; set; }
    public string? EmployeeFullName { get; set; }
    public string? DepartmentId { get; set; }
    public string? DepartmentName { get; set; }
}
