/*
 * Form for setting a password with no OldPassword field. Password is required and ConfirmPassword
 * must equal it through Compare, while Id and UserName are unvalidated.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.Models.IdentityModel
{
    public class SetNewPasswordModel
    {
        public string? Id { get; set; }

        [Display(Name = "InputModel_UserName")]
        public string? UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; } = null!;

        [DataType(DataType.Password)]
        [Display(Name = "InputModel_ConfirmPassword")]
        [Compare(nameof(Password), ErrorMessage = "ConfirmPasswordErrorMessage")]
        public string ConfirmPassword { get; set; } = null!;
    }
}
