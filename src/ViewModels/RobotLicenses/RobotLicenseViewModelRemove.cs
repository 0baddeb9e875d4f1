/*
 * Holds a robot license's id, optional name, license UID and the start and end of its expiration
 * range.
 */
namespace Master.ViewModels.RobotLicenses;

public class RobotLicenseViewModelRemove
{
    public int Id { get; set; }

    public string? Name { get; set; }

    [Display(Name = "Robot_LicenseUID")]
    public string LicenseUid { get; set; } = null!;

    [Display(Name = "Robot_ExpirationDateStart")]
    public DateTime ExpirationDateStart { get; set; }

    [Display(Name = "Robot_ExpirationDateEnd")]
    public DateTime ExpirationDateEnd { get; set; }
}
