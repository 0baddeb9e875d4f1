using System.Diagnostics.CodeAnalysis;
using System.Text;
using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.ViewModels.EventSubscription;

public record EventSubscriptionUpdateViewModel : EventSubscriptionViewModelBase<EventSubscriptionUpdateRequest>
{
    /// <summary>
    /// Gets or sets a value indicating whether the event subscription is disabled.
    /// Determines if the subscription is currently inactive and should not process events.
    /// </summary>
    public bool IsDisabled { get; set; }

    /// <summary>
    /// Used in the subscription details page. Determines whether the application should allow starting a new subscription edit workflow.
    /// </summary>
    public bool CanEdit { get; set; }

    /// <summary>
    /// Gets or sets an error message related to event subscription validation or operation.
    /// Used to communicate validation failures or processing errors to users.
    /// </summary>
    public string ValidationError { get; set; }

    /// <summary>
    /// Копирующий конструктор для подписки, наследующейся от родительского шаблона
    /// </summary>
    [SetsRequiredMembers]
    protected EventSubscriptionUpdateViewModel(EventSubscriptionUpdateViewModel original) : base(original)
    {
        IsDisabled = original.IsDisabled;
        CanEdit = original.CanEdit;
        ValidationError = original.ValidationError;
    }
    public EventSubscriptionUpdateViewModel() : base() { }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(EventSubscriptionUpdateViewModel));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Keeps the base fields first and appends the three update-only fields after them.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("IsDisabled = ");
        builder.Append(IsDisabled.ToString());
        builder.Append(", CanEdit = ");
        builder.Append(CanEdit.ToString());
        builder.Append(", ValidationError = ");
        builder.Append((object?)ValidationError);
        return true;
    }
}
