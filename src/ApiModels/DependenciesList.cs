/*
 * Wraps a list of dependency summaries as one response body.
 */
using System.Collections.Generic;

namespace Master.ApiModels
{
    public record DependenciesList
    {
        public List<DependencySummary> Dependencies { get; set; }
    }
}
