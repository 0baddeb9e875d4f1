/*
 * Carries editable employee card values; validation limits every field except IdentityUserId to at
 * most 100 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels;

public record EmployeeCardViewModelEdit
{
    public string IdentityUserId { get; set; } = null!;

    [MaxLength(100)]
    public string EmployeeId { get; set; } = null!;

    [MaxLength(100)]
    public string DepartmentName { get; set; } = null!;

    [MaxLength(100)]
    public string DepartmentId { get; set; } = null!;

    [MaxLength(100)]
    public string EmployeeFullName { get; set; } = null!;
}
