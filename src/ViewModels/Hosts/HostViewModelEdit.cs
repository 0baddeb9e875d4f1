/*
 * Host edit form model that adds an int-keyed map of dependent agents to the base host fields. It
 * prints that map after the base members in ToString.
 */
using System.Text;

namespace Master.ViewModels.Hosts;

public record HostViewModelEdit : HostViewModel
{
    /// <summary>
    /// There is no initializer, so DependentAgents is null on a new instance until it is assigned.
    /// </summary>
    private Dictionary<int, string> dependentAgents;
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
        builder.Append("HostViewModelEdit");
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

        builder.Append("DependentAgents = ");
        // Appending the dictionary writes its type name, not its entries, because Dictionary keeps
        // object's ToString.
        builder.Append(DependentAgents);
        return true;
    }
}
