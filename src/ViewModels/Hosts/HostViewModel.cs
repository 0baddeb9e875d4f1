/*
 * Record holding host form fields. Each field is a property over a private backing field, and
 * data-annotation attributes supply MVC validation rules and display labels. The constructor
 * starts the access-group dropdown list empty. ToString and the virtual PrintMembers hand-write
 * the record's printed form, so derived records call base.PrintMembers first and append their own
 * members after a comma.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.ViewModels.Abstractions;
using System.Text;

namespace Master.ViewModels.Hosts;

/// <summary>
/// Base view model for Host create/edit operations.
/// Contains common properties for host management.
/// </summary>
public record HostViewModel : IHasAccessGroupChoice
{
    private int                    id;
    private string                 name;
    private string                 hostKey;
    private string                 description;
    private bool                   withCredential;
    private int?                numScreenWidth;
    private int?                numScreenHeight;
    private int                 numAgentsLimit;
    private long?               accessGroupId;
    private List<SelectListItem> accessGroupsList;
    private bool                isDisabled;

    /// <summary>
    /// Only the dropdown list is initialized, so views can enumerate it without a null check; the
    /// other reference fields (name, hostKey, description) stay null until set.
    /// </summary>
    public HostViewModel()
    {
        accessGroupsList = [];
    }

    /// <summary>
    /// Host unique identifier.
    /// </summary>
    public int Id
    {
        get => id;
        set
        {
            id = value;
        }
    }

    /// <summary>
    /// Host display name.
    /// </summary>
    [Required]
    [MaxLength(50)]
    [Display(Name = "Name")]
    public string Name
    {
        get => name;
        set
        {
            name = value;
        }
    }

    /// <summary>
    /// Host unique key identifier.
    /// </summary>
    [RegularExpression(@"^[0-9A-Fa-f]{8}(-?[0-9A-Fa-f]{4}){3}-?[0-9A-Fa-f]{12}$")]
    [Required]
    [StringLength(36)]
    [Display(Name = "HostKey")]
    public string HostKey
    {
        // The regex accepts 32 hex digits in 8-4-4-4-12 groups, with each hyphen optional. The
        // hyphenated form is exactly 36 characters and so fits StringLength(36), and the
        // 32-character form without hyphens passes both checks too.
        get => hostKey;
        set
        {
            hostKey = value;
        }
    }

    /// <summary>
    /// Host description text.
    /// </summary>
    [Display(Name = "Description")]
    public string Description
    {
        get => description;
        set
        {
            description = value;
        }
    }

    /// <summary>
    /// Indicates whether the host uses credential-based connection.
    /// </summary>
    [Display(Name = "Host_WithCredential")]
    public bool WithCredential
    {
        get => withCredential;
        set
        {
            withCredential = value;
        }
    }

    /// <summary>
    /// Screen width.
    /// </summary>
    [Display(Name = "ScreenWidth")]
    public int? ScreenWidth
    {
        // Nullable, so a blank form field binds to null instead of failing binding; no range
        // attribute limits the value.
        get => numScreenWidth;
        set
        {
            numScreenWidth = value;
        }
    }

    /// <summary>
    /// Screen height.
    /// </summary>
    [Display(Name = "ScreenHeight")]
    public int? ScreenHeight
    {
        get => numScreenHeight;
        set
        {
            numScreenHeight = value;
        }
    }

    /// <summary>
    /// Maximum number of agents that can be assigned to this host.
    /// </summary>
    [Display(Name = "AgentsLimit")]
    [DefaultValue(0)]
    [Range(0, int.MaxValue, ErrorMessage = "Host_AgentsLimit_RangeErrorMessage")]
    public int AgentsLimit
    {
        // Range(0, int.MaxValue) rejects negative input during validation. DefaultValue(0) is only
        // metadata and does not set the field, which starts at 0 anyway as the int default.
        get => numAgentsLimit;
        set
        {
            numAgentsLimit = value;
        }
    }

    /// <summary>
    /// Access group identifier for authorization.
    /// </summary>
    [Display(Name = "AccessGroup")]
    public long? AccessGroupId
    {
        // Nullable, so "no group selected" binds as null rather than 0.
        get => accessGroupId;
        set
        {
            accessGroupId = value;
        }
    }

    /// <summary>
    /// Available access groups for dropdown selection.
    /// </summary>
    [Display(Name = "AccessGroupId")]
    public List<SelectListItem> AccessGroupsList
    {
        // The setter accepts any list, including null, which would undo the constructor's
        // empty-list start.
        get => accessGroupsList;
        set
        {
            accessGroupsList = value;
        }
    }

    /// <summary>
    /// Indicates whether the host is disabled.
    /// </summary>
    public bool IsDisabled
    {
        get => isDisabled;
        set
        {
            isDisabled = value;
        }
    }
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("HostViewModel");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Virtual so derived records can prepend these members to their own. It always returns true,
    /// which tells ToString that members were written and that it must add a space before the
    /// closing brace.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Id = ");
        builder.Append(Id.ToString());
        builder.Append(", Name = ");
        builder.Append((object?)Name);
        builder.Append(", HostKey = ");
        builder.Append((object?)HostKey);
        builder.Append(", Description = ");
        builder.Append((object?)Description);
        builder.Append(", WithCredential = ");
        builder.Append(WithCredential.ToString());
        builder.Append(", ScreenWidth = ");
        // Calling ToString on an empty int? yields an empty string, so a null width prints as
        // "ScreenWidth = , ". The same holds for ScreenHeight and AccessGroupId below.
        builder.Append(ScreenWidth.ToString());
        builder.Append(", ScreenHeight = ");
        builder.Append(ScreenHeight.ToString());
        builder.Append(", AgentsLimit = ");
        builder.Append(AgentsLimit.ToString());
        builder.Append(", AccessGroupId = ");
        builder.Append(AccessGroupId.ToString());
        builder.Append(", AccessGroupsList = ");
        // List<T> does not override ToString, so this appends the list's type name, not its items.
        builder.Append(AccessGroupsList);
        builder.Append(", IsDisabled = ");
        builder.Append(IsDisabled.ToString());
        return true;
    }
}
