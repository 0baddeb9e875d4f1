/*
 * Renders one row of small stacked bars: connected hosts against all hosts, connected agents
 * against all agents, and active users against all users, the last wrapped in a
 * FeatureFlagComponent for ActiveUsersMonitoring. The six values are loaded one after another on
 * every parameter set, each awaited before the next starts. The component's own cancellation token
 * goes to every call except the active-user count. Each bar is built by a shared helper that wraps
 * it in a render region, and the token source is cancelled when the component is disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Master.Pages.Layout.PageLayoutComponents;
using Master.Pages.MonitoringComponents;
using Master.Shared;

namespace Master.Pages.MonitoringWidgets
{
    public class CombinedInfoWidget : ComponentBase, IDisposable
    {
        private readonly CancellationTokenSource _cts = new();

        [Inject] 
        private IHostsWidgetService HostsWidgetService { get; set; }
        
        [Inject]
        private IStringLocalizer<SharedResource> Localizer { get; set; }
        
        [Inject]
        private IActiveUserWidgetService ActiveUserService { get; set; }
        
        [Inject]
        private IUsersService UsersService { get; set; }
        
        [Inject]
        private IFileVersionProvider FileVersionProvider { get; set; }

        private MonitoringDataItem HostsInfoData { get; set; }
        /// <summary>
        /// The counts start at 0, so the bars render against a zero total until the loads finish.
        /// </summary>
        private int HostsTotalCount { get; set; } = 0;
        private MonitoringDataItem AgentsInfoData { get; set; }
        private int AgentsTotalCount { get; set; } = 0;
        private MonitoringDataItem UsersActiveData { get; set; }
        private int UsersTotalCount { get; set; } = 0;

        protected override Task OnInitializedAsync()
        {
            // Only the hosts service receives the localizer; the active-user and users services
            // are used without one.
            HostsWidgetService.Localizer = Localizer;
            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // Each load is awaited before the next one starts, so the total wait is the sum of all
            // six calls.
            var hostsInfoData = await HostsWidgetService.GetHostsInfoConnectedData(_cts.Token)
                .ConfigureAwait(false);
            HostsInfoData = hostsInfoData;
            var hostsTotalCount = await HostsWidgetService.GetHostsInfoTotalCount(_cts.Token)
                .ConfigureAwait(false);
            HostsTotalCount = hostsTotalCount;
            // The configured task is stored first and awaited on the next line, which has the same
            // effect as awaiting in place.
            var agentsInfoData = HostsWidgetService.GetHostsInfoConnectedAgentsData(_cts.Token)
                .ConfigureAwait(false);
            AgentsInfoData = await agentsInfoData;
            var agentsTotalCount = HostsWidgetService.GetHostsInfoTotalAgentsCount(_cts.Token)
                .ConfigureAwait(false);
            AgentsTotalCount = await agentsTotalCount;
            
            // The label is localized under ActiveUsers and the bar uses the Orchid color. The
            // count call here takes no cancellation token.
            UsersActiveData = new()
            { Color = EVVIVIO.Master.Common.Constants.MonitoringSectorColor.Orchid, Label = Localizer["ActiveUsers"], Value = await ActiveUserService.GetActiveUsersCount() };
            UsersTotalCount = await UsersService.GetUsersCountAsync(_cts.Token);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-sm");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "monitoring-combined-small-stackedbar");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row monitoring-combined-small-container");
            // The helper opens its own region, so the 6, 7 and 11 passed in only need to be
            // distinct at this level, while the helper's inner sequences restart at 0.
            AddStackedBar(builder, 6, Localizer["Hosts"], "/Hosts", HostsInfoData, HostsTotalCount);
            AddStackedBar(builder, 7, Localizer["HostedAgents"], "/Hosts", AgentsInfoData, AgentsTotalCount);
            // The users bar is passed as ChildContent to FeatureFlagComponent with FlagName
            // ActiveUsersMonitoring, while the hosts and agents bars sit outside it.
            builder.OpenComponent<FeatureFlagComponent>(8);
            builder.AddComponentParameter(9, "FlagName", "ActiveUsersMonitoring");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(flagBuilder =>
                AddStackedBar(flagBuilder, 11, Localizer["Users"], "", UsersActiveData, UsersTotalCount)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The helper is static and keeps no state, so every value comes in as an argument. Its
        /// region keeps the fixed inner sequences 0 to 6 from clashing between calls.
        /// </summary>
        private static void AddStackedBar(RenderTreeBuilder builder, int sequence, string title, string link,
            MonitoringDataItem dataItem, int totalCount)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-auto p-2");
            builder.OpenComponent<SmallStackedBarComponent>(2);
            builder.AddComponentParameter(3, "Title", title);
            builder.AddComponentParameter(4, "Link", link);
            builder.AddComponentParameter(5, "DataItem", dataItem);
            builder.AddComponentParameter(6, "TotalCount", totalCount);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The source is cancelled, not disposed: the loads still running read _cts.Token between
        /// their steps, and a disposed source throws ObjectDisposedException there.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            _cts.Cancel();
        }
    }
}
