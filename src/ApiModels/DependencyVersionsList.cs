/*
 * Wraps a dependency's versions, using the version type from the view models.
 */
using System.Collections.Generic;
using Master.ViewModels;

namespace Master.ApiModels
{
    public record DependencyVersionsList
    {
        public List<DependencyVersion> Versions { get; set; }
    }
}
