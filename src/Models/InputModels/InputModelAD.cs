/*
 * User form model for Active Directory accounts, with the same fields as the local-user model.
 * Here the username is optional and only checked against the pattern, the password fields have no
 * validation, and the Active Directory user name is required.
 */
using System.ComponentModel.DataAnnotations;
using EVVIVIO.Master.Common.Models.Enums;
using DataType = System.ComponentModel.DataAnnotations.DataType;

namespace Master.Models.InputModels;

public class InputModelAD : IUserModel
{
    [Display(Name = "InputModel_Id")]
    public string? Id { get; set; }

    /// <summary>
    /// Without Required, a null or empty name passes; the pattern only limits the characters of a
    /// name that is given.
    /// </summary>
    [RegularExpression("^[a-zA-Z0-9-\\._@+]*$", ErrorMessage = "UsernameRegularExpressionErrorMessage")]
    [Display(Name = "InputModel_UserName")]
    public string? UserName { get; set; }

    [EmailAddress]
    [Display(Name = "InputModel_Email")]
    public string? Email { get; set; }

    [Display(Name = "Status")]
    public UserStatus Status { get; set; }

    /// <summary>
    /// These have no attributes, so the passwords are neither required nor compared with each other
    /// in this model.
    /// </summary>
    public string? Password { get; set; }
    public string? ConfirmPassword { get; set; }

    [DataType(DataType.Password)]
    [Display(Name = "InputModel_OldPassword")]
    public string? OldPassword { get; set; }

    [Display(Name = "Password_Change_Required")]
    public bool PasswordChangeRequired { get; set; }

    public string? ActiveDirectoryUserSid { get; set; }

    /// <summary>
    /// This is the only Required field, so the account cannot validate unless an Active Directory
    /// user is chosen.
    /// </summary>
    [Required]
    [Display(Name = "InputModel_ActiveDirectoryUserName")]
    public string? ActiveDirectoryUserName { get; set; }

    [Display(Name = "InputModel_ActiveDirectoryAuthentication")]
    public bool ActiveDirectoryAuthentication { get; set; }

    [Display(Name = "InputModel_OpenIDAuthentication")]
    public bool OpenIDAuthentication { get; set; }

    [Display(Name = "InputModel_OpenIDUserId")]
    public string? OpenIDUserId { get; set; }
    public bool IsOpenIDAvailable { get; set; }
    public bool IsActiveDirectoryAvailable { get; set; }

    public bool IsLdapEnabled { get; set; }

    public bool IsKerberosAvailable { get; set; }

    [Display(Name = "InputModel_KerberosAuthentication")]
    public bool KerberosAuthentication { get; set; }

    [Display(Name = "InputModel_KerberosUserId")]
    public string? KerberosUserId { get; set; }

    public int AdMinLength { get; set; }    public bool OnlyOneRoleForUser { get; set; }

    /// <summary>
    /// Same single-role view as the local-user model: reading gives the first role or an empty
    /// string, and writing replaces the list with the one value.
    /// </summary>
    public string UserRole
    {
        get => UserRoles?.FirstOrDefault() ?? string.Empty;
        set
        {
            UserRoles ??= new List<string>();
            UserRoles.Clear();
            UserRoles.Add(value);
        }
    }

    [Display(Name = "InputModel_UserRoles")]
    public List<string>? UserRoles { get; set; } = new List<string>();

    [Display(Name = "InputModel_UserGroups")]
    public List<long> UserGroups { get; set; } = new List<long>();

    public Dictionary<string, string>? AdUsers { get; set; } = new Dictionary<string, string>();

    public List<string> AllRolesList { get; set; } = new List<string>();

    public Dictionary<long, string> AllGroupsDictionary { get; set; } = new Dictionary<long, string>();
}
