/*
 * Password-change form. Password is required and ConfirmPassword must match it, while OldPassword,
 * Id, UserName and Email carry no validation rules.
 */
using System.ComponentModel.DataAnnotations;

namespace Master.Models.IdentityModel
{
    public class ChangePasswordModel
    {
        [Display(Name = "Id")]
        public string? Id { get; set; }

        [Display(Name = "InputModel_UserName")]
        public string? UserName { get; set; }

        [Display(Name = "InputModel_Email")]
        public string? Email { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Password")]
        public string Password { get; set; } = null!;

        /// <summary>
        /// Not marked Required, yet Compare fails whenever it differs from Password, so a null or
        /// empty confirmation fails while Password is set.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "InputModel_ConfirmPassword")]
        [Compare(nameof(Password), ErrorMessage = "ConfirmPasswordErrorMessage")]
        public string ConfirmPassword { get; set; } = null!;

        [DataType(DataType.Password)]
        [Display(Name = "InputModel_OldPassword")]
        public string? OldPassword { get; set; } = null!;

        [Display(Name = "Password_Change_Required")]
        public bool PasswordChangeRequired { get; set; }
    }
}
