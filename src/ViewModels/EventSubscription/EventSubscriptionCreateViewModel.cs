using System.Diagnostics.CodeAnalysis;
using System.Text;
using Master.Pages.Common.Wizard.Models;
using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.ViewModels.EventSubscription;

/// <summary>
/// The base record is generic over the request type, so create and update models share one set of
/// fields.
/// </summary>
public record EventSubscriptionCreateViewModel : EventSubscriptionViewModelBase<EventSubscriptionCreateRequest>
{
    /// <summary>
    /// Gets or sets the wizard state specific to the event subscription creation process.
    /// Manages wizard step progression, data persistence, and form state tracking during multi-step
    /// event subscription configuration.
    /// </summary>
    public WizardModel Wizard { get; set; }

    /// <summary>
    /// Копирующий конструктор для подписки, наследующейся от родительского шаблона
    /// </summary>
    [SetsRequiredMembers]
    protected EventSubscriptionCreateViewModel(EventSubscriptionCreateViewModel original) : base(original)
    {
        // Copies the wizard reference, so the copy and the original share the same wizard state.
        Wizard = original.Wizard;
    }

    /// <summary>
    /// A public parameterless constructor is needed for model binding and for creating the model
    /// directly.
    /// </summary>
    public EventSubscriptionCreateViewModel() : base() { }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(EventSubscriptionCreateViewModel));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// Wizard is printed through its own ToString, which may be only the type name.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Wizard = ");
        builder.Append(Wizard);
        return true;
    }
}
