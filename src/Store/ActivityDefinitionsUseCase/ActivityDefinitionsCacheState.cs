/*
 * Feature state holding the cached activity definitions keyed by unique name. It starts as an
 * empty dictionary.
 */
using Fluxor;
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Store.ActivityDefinitionsUseCase;

[FeatureState]
public record ActivityDefinitionsCacheState
{
    public required Dictionary<string, ActivityDefinition> AvailableActivitiesDefinitions { get; set; } = new();
}
