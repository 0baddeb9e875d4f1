using Blazor.Diagrams.Core.Geometry;

namespace Master.Models.Workflows.Diagrams.Models;

/// <summary>
/// Diagram block for a conditional activity, tied to its state entry by linkedActivityId.
/// </summary>
public class ConditionalActivityNodeModel : ActivityNodeModelBase
{
    /// <summary>
    /// This constructor should only be called for diagram duplication purposes(e.g. Undo/Redo action will call it)
    /// </summary>
    public ConditionalActivityNodeModel(string id, Guid linkedActivityId, Point? position = default) : base(id, linkedActivityId, position)
    {
    }
}
