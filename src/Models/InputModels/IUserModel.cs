/*
 * Mutable form model for creating or editing a user, holding identity, password, status, role,
 * group and external sign-in fields.
 */
using EVVIVIO.Master.Common.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace Master.Models.InputModels;

public interface IUserModel
{
    /// <summary>
    /// Id is a string, while group ids elsewhere in this model are long.
    /// </summary>
    string Id { get; set; }

    string UserName { get; set; }

    string Email { get; set; }
    /// <summary>
    /// Password, ConfirmPassword and OldPassword are plain settable strings, and nothing here
    /// enforces that any two of them match.
    /// </summary>
    string Password { get; set; }
    string ConfirmPassword { get; set; }
    string OldPassword { get; set; }

    bool PasswordChangeRequired { get; set; }

    UserStatus Status { get; set; }

    string ActiveDirectoryUserSid { get; set; }
    string ActiveDirectoryUserName { get; set; }
    bool ActiveDirectoryAuthentication { get; set; }
    /// <summary>
    /// UserRoles holds role names as strings, and UserGroups holds group ids as longs.
    /// </summary>
    List<string> UserRoles { get; set; }
    List<long> UserGroups { get; set; }

    bool OpenIDAuthentication { get; set; }

    string OpenIDUserId { get; set; }

    /// <summary>
    /// AdUsers maps one string to another.
    /// </summary>
    Dictionary<string, string> AdUsers { get; set; }

    List<string> AllRolesList { get; set; }
    /// <summary>
    /// Keys are long, the same type as the entries in UserGroups.
    /// </summary>
    Dictionary<long, string> AllGroupsDictionary { get; set; }
    bool IsOpenIDAvailable { get; set; }
    bool IsActiveDirectoryAvailable { get; set; }

    bool IsLdapEnabled { get; set; }

    bool IsKerberosAvailable { get; set; }

    bool KerberosAuthentication { get; set; }

    string KerberosUserId { get; set; }

    int AdMinLength { get; set; }

    /// <summary>
    /// Sits alongside both the UserRoles list and the single UserRole string below.
    /// </summary>
    bool OnlyOneRoleForUser { get; set; }

    string UserRole { get; set; }
}
