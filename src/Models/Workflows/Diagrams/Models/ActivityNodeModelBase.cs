/*
 * Abstract diagram node that passes its string node id and optional position to NodeModel and also
 * carries an activity Guid that is fixed at construction.
 */
using System;
using Blazor.Diagrams.Core.Geometry;
using Blazor.Diagrams.Core.Models;

namespace Master.Models.Workflows.Diagrams.Models
{
    public abstract class ActivityNodeModelBase
        : NodeModel
    {
        protected ActivityNodeModelBase(
            string id,
            Guid activityId,
            Point position = null)
            : base(id, position)
        { ActivityId = activityId; }
        public Guid ActivityId { get; }
    }
}
