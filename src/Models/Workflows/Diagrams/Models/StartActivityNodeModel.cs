/*
 * Node model for the start activity, passing its id, linked activity id and optional position to
 * the base.
 */
using Blazor.Diagrams.Core.Geometry;

namespace Master.Models.Workflows.Diagrams.Models;

public class StartActivityNodeModel : ActivityNodeModelBase
{
    public StartActivityNodeModel(
        string id,
        Guid linkedActivityId,
        Point? position = default) : base(id, linkedActivityId, position)
    {
    }
}
