/*
 * Displays three small stacked bars: connected hosts, connected hosted agents and active users.
 * Each bar gets a data item and a total. Every parameter update fetches all the figures one after
 * another, using the component's own cancellation token where a call accepts one. The users bar
 * renders only inside a FeatureFlagComponent for "ActiveUsersMonitoring". Disposal cancels the
 * token so that pending fetches can stop.
 */
using System.Threading;
using System.Threading.Tasks;
using Master.Pages.Layout.PageLayoutComponents;
using Master.Pages.MonitoringComponents;
using Master.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;
using System;

namespace Master.Pages.MonitoringWidgets
{
    public class CombinedInfoWidget : ComponentBase, IDisposable
    {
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

        /// <summary>
        /// Shared by every fetch in OnParametersSetAsync; Dispose(bool) cancels it.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        private MonitoringDataItem HostsInfoData { get; set; }
        private int HostsTotalCount { get; set; }
        private MonitoringDataItem AgentsInfoData { get; set; }
        private int AgentsTotalCount { get; set; }

        private MonitoringDataItem UsersActiveData { get; set; }
        private int UsersTotalCount { get; set;  }
        protected override Task OnInitializedAsync()
        {
            // Only the hosts service receives the localizer; the users figures are labelled
            // directly through Localizer below.
            HostsWidgetService.Localizer = Localizer;
            return base.OnInitializedAsync();
        }

        protected override async Task OnParametersSetAsync()
        {
            // The four host queries run in sequence, each awaited before the next begins, so a
            // slow or failing call delays or stops all of the ones after it.
            HostsInfoData = await HostsWidgetService.GetHostsInfoConnectedData(_cts.Token).ConfigureAwait(false);
            HostsTotalCount = await HostsWidgetService.GetHostsInfoTotalCount(_cts.Token).ConfigureAwait(false);
            AgentsInfoData = await HostsWidgetService.GetHostsInfoConnectedAgentsData(_cts.Token).ConfigureAwait(false);
            AgentsTotalCount = await HostsWidgetService.GetHostsInfoTotalAgentsCount(_cts.Token).ConfigureAwait(false);

            // The active-user count becomes the bar's value and the total user count, fetched
            // next, becomes its denominator.
            UsersActiveData = new MonitoringDataItem()
            {
                Value = await ActiveUserService.GetActiveUsersCount(),
                Color = EVVIVIO.Master.Common.Constants.MonitoringSectorColor.Orchid,
                Label = Localizer["ActiveUsers"]
            };
          
            // Cancelling _cts in Dispose aborts this call if the component goes away while it is
            // pending.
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

            // The hosts and hosted-agents bars have the same layout and differ only in title, data
            // and sequence numbers.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-auto p-2");
            builder.OpenComponent<SmallStackedBarComponent>(8);
            builder.AddComponentParameter(9, "Title", Localizer["Hosts"].Value);
            builder.AddComponentParameter(10, "Link", "/Hosts");
            builder.AddComponentParameter(11, "DataItem", HostsInfoData);
            builder.AddComponentParameter(12, "TotalCount", HostsTotalCount);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-auto p-2");
            builder.OpenComponent<SmallStackedBarComponent>(15);
            builder.AddComponentParameter(16, "Title", Localizer["HostedAgents"].Value);
            builder.AddComponentParameter(17, "Link", "/Hosts");
            builder.AddComponentParameter(18, "DataItem", AgentsInfoData);
            builder.AddComponentParameter(19, "TotalCount", AgentsTotalCount);
            builder.CloseComponent();
            builder.CloseElement();

            // The flag component decides whether the child content renders, so the users bar
            // appears only when "ActiveUsersMonitoring" allows it, while its data is fetched
            // regardless.
            builder.OpenComponent<FeatureFlagComponent>(20);
            builder.AddComponentParameter(21, "FlagName", "ActiveUsersMonitoring");
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(23, "div");
                content.AddAttribute(24, "class", "col-auto p-2");
                content.OpenComponent<SmallStackedBarComponent>(25);
                content.AddComponentParameter(26, "Title", Localizer["Users"].Value);
                // An empty link is passed, unlike the other two bars, which point to "/Hosts".
                content.AddComponentParameter(27, "Link", "");
                content.AddComponentParameter(28, "DataItem", UsersActiveData);
                content.AddComponentParameter(29, "TotalCount", UsersTotalCount);
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();

            // These three closes match the three outer divs opened at the top; each bar closed its
            // own wrapper div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path the token source is not touched.
            if (!disposing)
                return;

            // case normal dispose
            _cts.Cancel();
        }
    }
}
