/*
 * On each fetch result, replaces the cached definitions dictionary as a whole through a record
 * copy, leaving every other state member unchanged.
 */
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowGridUseCase;
using Master.Store.WorkflowFormUseCase;
using Fluxor;

namespace Master.Store.ActivityDefinitionsUseCase;

public class ActivityDefinitionsCacheReducers
{
    [ReducerMethod]
    public static ActivityDefinitionsCacheState ReduceFetchActivityDefinitionsActionResultAction(
        ActivityDefinitionsCacheState state,
        ActivityDefinitionsCacheActions.FetchActivityDefinitionsActionResult action) =>
        state with
        {
            AvailableActivitiesDefinitions = action.ActivityDefinitions,
        };
}
