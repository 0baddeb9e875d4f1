/*
 * Action records for loading activity definitions: a request that carries no data, and a result
 * holding the definitions keyed by unique name.
 */
using EVVIVIO.Master.Workflows.Contracts.Models;

namespace Master.Store.ActivityDefinitionsUseCase;

public class ActivityDefinitionsCacheActions
{
    public record FetchActivityDefinitionsAction;

    public record FetchActivityDefinitionsActionResult(
        Dictionary<string, ActivityDefinition> ActivityDefinitions);
}
