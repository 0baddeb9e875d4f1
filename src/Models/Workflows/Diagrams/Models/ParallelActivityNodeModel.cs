using Blazor.Diagrams.Core.Geometry;

namespace Master.Models.Workflows.Diagrams.Models;

/// <summary>
/// Diagram block for a parallel activity, tied to its state entry by linkedActivityId.
/// </summary>
public class ParallelActivityNodeModel : ActivityNodeModelBase
{
    /// <summary>
    /// This constructor should only be called for diagram duplication purposes(e.g. Undo/Redo action will call it)
    /// </summary>
    public ParallelActivityNodeModel(
        string id,
        Guid linkedActivityId,
        Point? position = default) : base(id, linkedActivityId, position)
    {
    }
}
