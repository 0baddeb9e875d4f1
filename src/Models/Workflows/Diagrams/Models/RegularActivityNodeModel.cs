using Blazor.Diagrams.Core.Geometry;

namespace Master.Models.Workflows.Diagrams.Models;

/// <summary>
/// Diagram block for a plain activity, tied to its state entry by linkedActivityId.
/// </summary>
public class RegularActivityNodeModel : ActivityNodeModelBase
{
    /// <summary>
    /// This constructor should only be called for diagram duplication purposes(e.g. Undo/Redo action will call it)
    /// </summary>
    public RegularActivityNodeModel(string id, Guid linkedActivityId, Point? position = null) : base(id, linkedActivityId, position)
    {
    }
}
