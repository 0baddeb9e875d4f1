using System.Text;

namespace Master.ViewModels.EventSubscription;

/// <summary>
/// Sealed, so PrintMembers is private and non-virtual, unlike the other records.
/// </summary>
public sealed record EventSubscriptionDeleteViewModel
{
    /// <summary>
    /// Gets or sets the unique identifier for the event subscription.
    /// Used to identify the specific event subscription when performing operations like deletion.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// Gets or sets the name of the event subscription.
    /// Contains the human-readable name of the event subscription for display purposes.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the description of the event subscription.
    /// Contains a detailed description of what the event subscription does and its purpose.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets an error message related to the event subscription operation.
    /// Used to provide user-friendly error information when operations like deletion fail.
    /// </summary>
    public string ErrorMessage { get; set; }
    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(EventSubscriptionDeleteViewModel));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Always returns true because the members are always written, so ToString always adds the
    /// trailing space.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Id = ");
        builder.Append(Id.ToString());
        builder.Append(", Name = ");
        builder.Append((object?)Name);
        builder.Append(", Description = ");
        builder.Append((object?)Description);
        builder.Append(", ErrorMessage = ");
        builder.Append((object?)ErrorMessage);
        return true;
    }
}
