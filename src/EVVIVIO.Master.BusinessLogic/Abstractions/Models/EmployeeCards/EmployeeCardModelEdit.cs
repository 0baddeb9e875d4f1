namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.EmployeeCards;

/// <summary>
/// The employee data kept with a user account.
/// </summary>
public class EmployeeCardModelEdit
{
    public string IdentityUserId { get; set; } = null!;

    public string EmployeeId { get; set; } = null!;

    public string DepartmentName { get; set; } = null!;

    public string DepartmentId { get; set; } = null!;

    public string EmployeeFullName { get; set; } = null!;
}
