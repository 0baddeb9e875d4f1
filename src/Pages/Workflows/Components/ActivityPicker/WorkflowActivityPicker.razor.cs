/*
 * Builds the picker's grouped, searchable list of activity definitions from the Fluxor
 * activity-definitions cache state. RebuildGroupMapping turns the cached definitions into a
 * per-group dictionary; it runs at initialization, whenever the cache state changes, and whenever
 * the search term changes. VisibleGroups then reads that dictionary in a fixed group order. The
 * cache subscription made in OnInitialized is removed in Dispose, and ReloadActivities asks the
 * store to fetch the definitions again.
 */
using Fluxor;
using Fluxor.Blazor.Web.Components;
using Master.Store.ActivityDefinitionsUseCase;
using static Master.Store.ActivityDefinitionsUseCase.ActivityDefinitionsCacheActions;
using Master.Store.WorkflowCanvasUseCase.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Workflows.Contracts.Models;
using Master.Shared;

namespace Master.Pages.Workflows.Components.ActivityPicker;

public sealed partial class WorkflowActivityPicker : FluxorComponent
{
    [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;
    [Inject] private IState<ActivityDefinitionsCacheState> ActivityDefinitionsCache { get; set; } = null!;
    [Inject] private IDispatcher Dispatcher { get; set; } = null!;
    [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

    /// <summary>
    /// Fixes the display order of groups; a group missing from this array is never shown, even if
    /// it has matching activities.
    /// </summary>
    private static readonly ActivityUiGroup[] GroupRenderOrder =
    [
        ActivityUiGroup.Common,
        ActivityUiGroup.Queue,
        ActivityUiGroup.Bot,
        ActivityUiGroup.Gateways
    ];

    private Dictionary<ActivityUiGroup, List<ActivityDefinition>> _groupMapping = new();
    private string _searchTerm = string.Empty;

    private string SearchTerm
    {
        get => _searchTerm;
        set
        {
            // Assigning the same term again skips the rebuild.
            if (_searchTerm == value) return;
            _searchTerm = value;
            RebuildGroupMapping();
        }
    }

    /// <summary>
    /// Only groups that have at least one activity after filtering are returned.
    /// </summary>
    private IEnumerable<KeyValuePair<ActivityUiGroup, List<ActivityDefinition>>> VisibleGroups =>
        GroupRenderOrder
            .Where(g => _groupMapping.TryGetValue(g, out var items) && items.Count > 0)
            .Select(g => new KeyValuePair<ActivityUiGroup, List<ActivityDefinition>>(g, _groupMapping[g]));

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // The handler is removed in Dispose, so the disposed component is not rebuilt on later
        // cache changes.
        ActivityDefinitionsCache.StateChanged += OnActivityDefinitionsChanged;
        RebuildGroupMapping();
    }

    private void OnActivityDefinitionsChanged(object? sender, EventArgs e)
    {
        RebuildGroupMapping();
        // The event can fire outside the renderer's context, so the re-render goes through
        // InvokeAsync.
        _ = InvokeAsync(StateHasChanged);
    }

    private void ClearSearch()
    {
        SearchTerm = string.Empty;
    }

    private void RebuildGroupMapping()
    {
        var activitiesList = ActivityDefinitionsCache.Value.AvailableActivitiesDefinitions;

        // An empty cache resets the mapping, so stale groups are not shown.
        if (activitiesList.Count == 0)
        {
            _groupMapping = new Dictionary<ActivityUiGroup, List<ActivityDefinition>>();
            return;
        }

        IEnumerable<ActivityDefinition> visibleActivities = activitiesList.Values.AsEnumerable();

        if (!string.IsNullOrWhiteSpace(_searchTerm))
        {
            visibleActivities = visibleActivities.Where(d =>
            {
                var localized = Localizer[d.UniqueName];
                // Matches the localized name; when there is no resource, it falls back to
                // DisplayName, then UniqueName.
                var text = localized.ResourceNotFound ? (d.ActivityInterface.DisplayName ?? d.UniqueName) : localized.Value;

                return text.Contains(_searchTerm, StringComparison.OrdinalIgnoreCase);
            });
        }

        _groupMapping = visibleActivities
            .GroupBy(d => ActivityGroupMapping.GetUiGroup(d.UniqueName))
            .ToDictionary(
                g => g.Key,
                g =>
                {
                    // The group's configured name list gives the preferred position of each
                    // activity.
                    var preferredOrder = ActivityGroupMapping.AvailableGroups
                        .FirstOrDefault(x => x.Group == g.Key).ActivityUniqueNames;

                    return g
                        .OrderBy(d =>
                        {
                            // Unlisted names sort last; with [A,B], B gets 1 and C gets
                            // int.MaxValue. Ties among them are ordered by name, ignoring case.
                            var idx = preferredOrder?.IndexOf(d.UniqueName) ?? -1;
                            return idx < 0 ? int.MaxValue : idx;
                        })
                        .ThenBy(d => d.ActivityInterface.DisplayName ?? d.Name ?? d.UniqueName, StringComparer.OrdinalIgnoreCase)
                        .ToList();
                });
    }

    protected override void Dispose(bool disposing)
    {
        // Detaches the handler added in OnInitialized.
        ActivityDefinitionsCache.StateChanged -= OnActivityDefinitionsChanged;
        base.Dispose(disposing);
    }

    private void ReloadActivities()
    {
        // The new definitions arrive through the StateChanged handler.
        Dispatcher.Dispatch(new FetchActivityDefinitionsAction());
    }
}
