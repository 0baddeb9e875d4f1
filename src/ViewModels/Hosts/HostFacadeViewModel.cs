/*
 * Extends the host form model with an access group name and an int-keyed map of dependent agents.
 * ToString and PrintMembers hand-write the record's printed form: the base host members come
 * first, then a comma, then Group and DependentAgents.
 */
using System.ComponentModel.DataAnnotations;
using System.Text;

namespace Master.ViewModels.Hosts;

/// <summary>
/// View model for Host Facade editing. Extends HostViewModel with Group and DependentAgents.
/// </summary>
public record HostFacadeViewModel : HostViewModel
{
    private string       group;
    /// <summary>
    /// Unlike the base AccessGroupsList, which the constructor sets to an empty list, this
    /// dictionary is null until it is assigned.
    /// </summary>
    private Dictionary<int, string> dependentAgents;

    [Display(Name = "AccessGroup")]
    public string Group
    {
        get => group;
        set
        {
            group = value;
        }
    }

    public Dictionary<int, string> DependentAgents
    {
        get => dependentAgents;
        set
        {
            dependentAgents = value;
        }
    }
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("HostFacadeViewModel");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Group = ");
        // Casting to object? selects StringBuilder.Append(object), which appends nothing when
        // Group is null, so the output reads "Group = , ".
        builder.Append((object?)Group);
        builder.Append(", DependentAgents = ");
        // Dictionary does not override ToString, so this appends the dictionary's type name rather
        // than its key/value pairs.
        builder.Append(DependentAgents);
        return true;
    }
}
