/*
 * User edit form model with validated identity fields, role and group selections, and per-provider
 * login settings for Active Directory, OpenID and Kerberos. It also carries lookup data such as
 * AllRolesList and AllGroupsDictionary for building the form. UserRole is a single-role view over
 * UserRoles.
 */
using System.ComponentModel.DataAnnotations;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.IdentityModel
{
    public class UserEditModel
    {
        [Display(Name = "Id")]
        public string? Id { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only names, so the pattern's star never
        /// admits an empty name. Otherwise only ASCII letters, digits and the punctuation listed in
        /// the class pass.
        /// </summary>
        [Required]
        [RegularExpression("^[a-zA-Z0-9-\\._@+]*$", ErrorMessage = "UsernameRegularExpressionErrorMessage")]
        [Display(Name = "InputModel_UserName")]
        public string UserName { get; set; } = null!;

        /// <summary>
        /// EmailAddress accepts null, so Email stays optional.
        /// </summary>
        [EmailAddress(ErrorMessage = "InvalidEmailErrorMessage")]
        [Display(Name = "Email")]
        public string? Email { get; set; }

        [Display(Name = "Status")]
        public UserStatus Status { get; set; }

        public string? ActiveDirectoryUserSid { get; set; }
        
        public string? ActiveDirectoryUserName { get; set; }

        [Display(Name = "InputModel_ActiveDirectoryAuthentication")]
        public bool ActiveDirectoryAuthentication { get; set; }

        /// <summary>
        /// The getter returns the first entry of UserRoles, or an empty string when there is none;
        /// for example, ["A","B"] reads as "A". The setter replaces the whole list with the one
        /// value, so setting "C" leaves ["C"].
        /// </summary>
        [Display(Name = "InputModel_UserRole")]
        public string UserRole
        {
            get => UserRoles.FirstOrDefault() ?? string.Empty;
            set
            {
                // Recreates the list if UserRoles was set to null, so the following Clear does not
                // throw.
                UserRoles ??= new List<string>();
                UserRoles.Clear();
                UserRoles.Add(value);
            }
        }

        [Display(Name = "InputModel_UserRoles")]
        public List<string> UserRoles { get; set; } = new();

        [Display(Name = "InputModel_UserGroups")]
        public List<long>? UserGroups { get; set; }

        [Display(Name = "InputModel_OpenIDAuthentication")]
        public bool OpenIDAuthentication { get; set; }

        [Display(Name = "InputModel_OpenIDUserId")]
        public string? OpenIDUserId { get; set; }

        public Dictionary<string, string> AdUsers { get; set; } = new ();

        public int AdMinLength { get; set; }

        public string? Comment { get; set; }

        public bool IsDisabled { get; set; }

        public bool OnlyOneRoleForUser { get; init; }
        
        public List<string> AllRolesList { get; set; } = new ();
        public Dictionary<long, string> AllGroupsDictionary { get; set; } = new ();
        public bool IsOpenIDAvailable { get; set; }
        public bool IsActiveDirectoryAvailable { get; set; }
        public bool IsLdapEnabled { get; set; }
        public bool IsKerberosAvailable { get; set; }
        /// <inheritdoc cref="KerberosUserInputModel.KerberosAuthentication"/>
        [Display(Name = "InputModel_KerberosAuthentication")]
        public bool KerberosAuthentication { get; set; }

        /// <inheritdoc cref="KerberosUserInputModel.KerberosUserId"/>
        [Display(Name = "InputModel_KerberosUserId")]
        public string? KerberosUserId { get; set; }
    }
}
