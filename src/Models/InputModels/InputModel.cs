/*
 * Form model for creating or editing a user with a local password. Its DataAnnotations attributes
 * make the username, the password and a matching confirmation required. It also records which
 * sign-in methods (Active Directory, OpenID, Kerberos, LDAP) are available or chosen, holds the
 * user's roles and groups, and carries the full role and group lists the form offers.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models.Enums;
using DataType = System.ComponentModel.DataAnnotations.DataType;

namespace Master.Models.InputModels;

public class InputModel :IUserModel
{
    [Display(Name = "InputModel_Id")]
    public string? Id { get; set; }

    [Required]
    [RegularExpression("^[a-zA-Z0-9-\\._@+]*$", ErrorMessage = "UsernameRegularExpressionErrorMessage")]
    [Display(Name = "InputModel_UserName")]
    public string? UserName { get; set; }

    [EmailAddress]
    [Display(Name = "InputModel_Email")]
    public string? Email { get; set; }

    [Display(Name = "Status")]
    public UserStatus Status { get; set; }

    [Required]
    [DataType(DataType.Password)]
    [Display(Name = "Password")]
    public string? Password { get; set; }

    [Required]
    [DataType(DataType.Password)]
    [Compare("Password", ErrorMessage = "ConfirmPasswordErrorMessage")]
    [Display(Name = "InputModel_ConfirmPassword")]
    public string? ConfirmPassword { get; set; }

    [DataType(DataType.Password)]
    [Display(Name = "InputModel_OldPassword")]
    public string? OldPassword { get; set; }

    [Display(Name = "Password_Change_Required")]
    public bool PasswordChangeRequired { get; set; }

    public string? ActiveDirectoryUserSid { get; set; }

    public string? ActiveDirectoryUserName { get; set; }

    [Display(Name = "InputModel_ActiveDirectoryAuthentication")]
    public bool ActiveDirectoryAuthentication { get; set; }

    [Display(Name = "InputModel_OpenIDAuthentication")]
    public bool OpenIDAuthentication { get; set; }

    [Display(Name = "InputModel_OpenIDUserId")]
    public string? OpenIDUserId { get; set; }

    public int AdMinLength { get; set; }
    
    public bool IsOpenIDAvailable { get; set; }

    public bool IsActiveDirectoryAvailable { get; set; }   
    
    public bool IsLdapEnabled { get; set; }    

    public bool IsKerberosAvailable { get; set; } 

    [Display(Name = "InputModel_KerberosAuthentication")]
    public bool KerberosAuthentication { get; set; }

    [Display(Name = "InputModel_KerberosUserId")]
    public string? KerberosUserId { get; set; }

    public bool OnlyOneRoleForUser { get; set; }

    /// <summary>
    /// UserRole treats the role list as a single role. Reading it returns the first entry, or an
    /// empty string when the list is null or empty. Setting it replaces the whole list with just
    /// the given value, so setting it after several roles were picked drops all but that one.
    /// </summary>
    public string UserRole
    {
        get => UserRoles?.FirstOrDefault() ?? string.Empty;
        set
        {
            // If the list was set to null, it is recreated first so the setter never works on a
            // null list.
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
