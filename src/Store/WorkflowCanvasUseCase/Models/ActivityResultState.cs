/*
 * Keeps one named, typed output value of an activity as a Fluxor store entity. It is built from a
 * contract ActivityResult either by constructor or by implicit conversion.
 */
using System.Text;
using Master.Store.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Store.WorkflowCanvasUseCase.Models;

public partial record ActivityResultState : FluxorEntity<Guid>
{
    /// <summary>
    /// Starts as a result of type String with an empty name.
    /// </summary>
    public ActivityResultState() : this(string.Empty, ActivityDataTypes.String)
    {
    }

    public ActivityResultState(ActivityResult result) : this(result.Name, result.Type, result.Value)
    {
    }

    public static implicit operator ActivityResultState(ActivityResult result)
    {
        return new ActivityResultState(result.Name, result.Type, result.Value);
    }

    public string Name { get; set; }

    public ActivityDataTypes Type { get; set; }

    public string Value { get; set; }

    /// <summary>
    /// Lets callers write var (name, type, value) = result to read the three stored properties in
    /// that order.
    /// </summary>
    public void Deconstruct(out string name, out ActivityDataTypes type, out string value)
    {
        name = Name;
        type = Type;
        value = Value;
    }

    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("ActivityResultState");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Name and Value are appended as they are, so an empty or null Value prints nothing after
    /// "Value = ".
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("Name = ");
        builder.Append(Name);
        builder.Append(", Type = ");
        builder.Append(Type.ToString());
        builder.Append(", Value = ");
        builder.Append(Value);
        return true;
    }
}
