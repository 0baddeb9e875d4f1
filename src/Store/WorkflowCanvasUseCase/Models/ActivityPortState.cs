/*
 * Holds one port of a workflow activity in the Fluxor store: where the port sits on the activity's
 * box and which outcome it carries. A port is built from raw values or from a contract
 * ActivityPort and converts to ActivityPortMetadata. It also supplies the diagram library's port
 * alignment through Alignment. IsInbound and Alignment are recomputed on every read from
 * PortAlignment and Outcome, so setting either property changes them at once.
 */
using System.Text;
using Blazor.Diagrams.Core.Models;
using Master.Store.Models;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Presentation;

namespace Master.Store.WorkflowCanvasUseCase.Models;

public record ActivityPortState : FluxorEntity<Guid>
{
    /// <summary>
    /// A fresh Guid is generated for the entity key.
    /// </summary>
    public ActivityPortState(EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment alignment,
        PortOutcomes outcome) : base(Guid.NewGuid())
    {
        PortAlignment = alignment;
        Outcome = outcome;
    }

    /// <summary>
    /// Runs the two-value constructor first, which generates a Guid, and then overwrites Id with
    /// the given one so a known port keeps its key.
    /// </summary>
    public ActivityPortState(Guid id, EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment alignment,
        PortOutcomes outcome) : this(alignment, outcome)
    {
        Id = id;
    }

    /// <summary>
    /// Copies the contract port's alignment and outcome but takes no Id from it, so every call
    /// makes a new Id.
    /// </summary>
    public ActivityPortState(ActivityPort port) : base(Guid.NewGuid())
    {
        PortAlignment = port.Allignment;
        Outcome = port.Outcome;
    }

    /// <summary>
    /// Only Id and PortAlignment are carried over; Outcome is dropped in this conversion.
    /// </summary>
    public static implicit operator ActivityPortMetadata(ActivityPortState state)
    {
        return new ActivityPortMetadata
        {
            Id = state.Id,
            Alignment = state.PortAlignment
        };
    }

    /// <summary>
    /// Completed, Success and Error count as inbound and the other listed outcomes do not. Any enum
    /// value not listed throws ArgumentOutOfRangeException.
    /// </summary>
    public bool IsInbound =>
        Outcome switch
        {
            PortOutcomes.Completed or PortOutcomes.Success or PortOutcomes.Error => true,
            PortOutcomes.Undefined or PortOutcomes.Cancelled or PortOutcomes.OnEmail or PortOutcomes.Failure
                or PortOutcomes.Unexpected => false,
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Maps each contract alignment to the diagram library's alignment of the same name, except
    /// Undefined, which is drawn at Bottom. Unlisted values throw.
    /// </summary>
    public PortAlignment Alignment =>
        PortAlignment switch
        {
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.Undefined => Blazor.Diagrams.Core.Models.PortAlignment.Bottom,
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.Top => Blazor.Diagrams.Core.Models.PortAlignment.Top,
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.TopRight => Blazor.Diagrams.Core.Models.PortAlignment.TopRight,
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.Right => Blazor.Diagrams.Core.Models.PortAlignment.Right,
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.BottomRight => Blazor.Diagrams.Core.Models.PortAlignment
                .BottomRight,
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.Bottom => Blazor.Diagrams.Core.Models.PortAlignment.Bottom,
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.BottomLeft => Blazor.Diagrams.Core.Models.PortAlignment
                .BottomLeft,
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.Left => Blazor.Diagrams.Core.Models.PortAlignment.Left,
            EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment.TopLeft => Blazor.Diagrams.Core.Models.PortAlignment.TopLeft,
            _ => throw new ArgumentOutOfRangeException()
        };

    public EVVIVIO.Master.Workflows.Contracts.Models.Presentation.ActivityPortAlignment PortAlignment { get; set; }
    public PortOutcomes Outcome { get; set; }

    public override string ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("ActivityPortState");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Prints the computed IsInbound and Alignment as well as the stored values, so a port with an
    /// unlisted Outcome or PortAlignment makes ToString throw. For example, Outcome Success with
    /// PortAlignment Undefined prints IsInbound = True, Alignment = Bottom, PortAlignment =
    /// Undefined.
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("IsInbound = ");
        builder.Append(IsInbound.ToString());
        builder.Append(", Alignment = ");
        builder.Append(Alignment.ToString());
        builder.Append(", PortAlignment = ");
        builder.Append(PortAlignment.ToString());
        builder.Append(", Outcome = ");
        builder.Append(Outcome.ToString());
        return true;
    }
}
