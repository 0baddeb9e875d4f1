using Master.Store.Models;

namespace Master.Store.WorkflowCanvasUseCase.Models;

/// <summary>
/// A link between two activity ports on the canvas.
/// </summary>
public record LinkState() : FluxorEntity<Guid>(Guid.Empty)
{
    public Guid SourceId { get; init; }
    public Guid TargetId { get; init; }
    public Guid SourcePortId { get; init; }
    public Guid TargetPortId { get; init; }
    public string SourcePort { get; init; }
    public string TargetPort { get; init; }
}
