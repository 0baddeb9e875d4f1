/*
 * Carries employee card values as init-only properties, so they can be set only while the record
 * is constructed.
 */
namespace Master.ViewModels;

public record EmployeeCardViewModelCreate
{
    public string IdentityUserId { get; init; } = null!;

    public string EmployeeId { get; init; } = null!;

    public string DepartmentName { get; init; } = null!;

    public string DepartmentId { get; init; } = null!;

    public string EmployeeFullName { get; init; } = null!;
}
