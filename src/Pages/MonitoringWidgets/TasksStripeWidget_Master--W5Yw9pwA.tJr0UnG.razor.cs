/*
 * Shows a stacked-bar widget of work-definition statistics inside a MonitoringBlock frame.
 * Initialization hands the localizer to the injected service, loads the work-definition list
 * behind the primary-parameter filter, and then runs the base initialization. Each time parameters
 * are set, the statistics are reloaded for the current Period and primary parameter.
 * BuildRenderTree passes them to a StackedBarComponent nested as the block's child content.
 */
using System.Threading.Tasks;
using Master.Pages.MonitoringComponents;
using Master.Pages.MonitoringModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Common.Models.BlazorModels;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages.MonitoringWidgets
{
    public class TasksStripeWidget : WidgetComponentBase
    {
        [Inject] private IWorkDefinitionsStripeWidgetService WorkDefinitionsWidgetService { get; set; } = null!;
        [Inject] private IFileVersionProvider FileVersionProvider { get; set; } = null!;

        private IEnumerable<MonitoringDataItem> WorkDefinitionsStatData { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            // Assigned before the list request, so the service already holds the localizer when it
            // is first called.
            WorkDefinitionsWidgetService.Localizer = Localizer;

            // Fetched only once, because OnInitializedAsync runs once per instance. The list feeds
            // the block's filter and is awaited before base initialization.
            PrimaryParameterList = await WorkDefinitionsWidgetService.GetWorkDefinitionListAsync(Cts.Token);

            await base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // With Period or Parameters null, no request is made and the previous data stays, or
            // null before the first load.
            if (Period != null && Parameters != null)
            {
                WorkDefinitionsStatData = await WorkDefinitionsWidgetService
                                                .GetWorkDefinitionsStatDataAsync(Period, Parameters.PrimaryParameter, Cts.Token)
                                                .ConfigureAwait(false);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MonitoringBlock>(0);
            // The key is built from the runtime type name and resolves to "TasksStripeWidgetName".
            builder.AddComponentParameter(1, "Title", (string)Localizer[GetType().Name + "Name"]);
            // The query string is part of the link given to the block, so the work-definitions
            // page opens with showDefault=true.
            builder.AddComponentParameter(2, "Link", "/WorkDefinitions?showDefault=true");
            builder.AddComponentParameter(3, "CloseCallback", EventCallback.Factory.Create(this, OnCloseCallbackAsync));
            builder.AddComponentParameter(4, "AddCallback", EventCallback.Factory.Create(this, OnCloneCallbackAsync));
            builder.AddComponentParameter(5, "Parameters", Parameters);
            builder.AddComponentParameter(6, "ParametersChanged", EventCallback.Factory.Create<WidgetParameters>(this, OnWidgetParametersChangedAsync));
            builder.AddComponentParameter(7, "PrimaryParameterList", PrimaryParameterList);
            builder.AddComponentParameter(8, "ShowFilters", ShowFilters);
            // The lambda reads WorkDefinitionsStatData at render time, so it shows the latest
            // loaded statistics.
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<StackedBarComponent>(10);
                content.AddComponentParameter(11, "Data", WorkDefinitionsStatData);
                content.AddComponentParameter(12, "TotalElementsLabel", "MonitoringTotalElements");
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
