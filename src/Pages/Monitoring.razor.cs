/*
 * Drives a monitoring page. On initialization it formats the current date using the client
 * time-zone offset taken from the HTTP request. It also restores the selected date period, the
 * widget list and the active tab from browser local storage under "monitoringPeriodId",
 * "monitoringWidgets" and "activeTabIndex". The handlers change this state in memory and write it
 * back under the same keys, so the next initialization restores the user's last choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Master.HtmlHelpers;
using Master.Pages.MonitoringModels;
using static Master.Pages.MonitoringModels.Monitoring;
using Master.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Services.Extensions;
using EVVIVIO.Master.Common.Filters;
using EVVIVIO.Master.Common.Services.Abstractions.BlazorWidgetServices;
using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.Pages
{
    [Authorize]
    public partial class Monitoring : ComponentBase
    {
        [Inject] private ILicensesWidgetService MonitoringService { get; set; }
        [Inject] private IStringLocalizer<SharedResource> Localizer { get; set; }
        [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; }
        [Inject] private ILocalStorageService LocalStorage { get; set; }

        private DatePeriod SelectedPeriod { get; set; }
        private IEnumerable<DatePeriod> PeriodItems { get; set; }

        private RequestSettings requestSettings;
        private string CurrentDate { get; set; }

        private bool PopupVisible { get; set; } = false;

        private List<WidgetInstanceItem> MonitoringWidgets { get; set; }

        private WidgetParameters DefaultWorkQueueParameters { get; set; }
        private int _activeTabIndex = 0;

        protected override async Task OnInitializedAsync()
        {
            MonitoringService.Localizer = Localizer;
            requestSettings = HttpContextAccessor.HttpContext.GetRequestSettings();
            var timeZoneOffset = this.requestSettings.ClientTimeZoneOffset;
            CurrentDate = EVVIVIO.Master.Common.Extensions.DateTimeExtensions.ToDateTimeString(DateTime.UtcNow, timeZoneOffset);

            // A missing key yields the enum's default value. The value is written as an int in
            // OnDatePeriodChanged and read back here as the enum.
            var selectedPeriodIdFromCookies = await LocalStorage.GetItemAsync<DatePeriodEnum>("monitoringPeriodId");
            // Nothing stored becomes an empty list, so the widget handlers can call Add and Find
            // without null checks.
            MonitoringWidgets = await LocalStorage.GetItemAsync<List<WidgetInstanceItem>>("monitoringWidgets") ?? new List<WidgetInstanceItem>();

            PeriodItems = DataHelper.CreateDatePeriodComboBoxData();
            // If no combo item matches the stored period, a new CURRENT_DAY period with 24 is
            // used. That fallback instance is not one of the PeriodItems.
            SelectedPeriod = PeriodItems.FirstOrDefault(p => p.Period == selectedPeriodIdFromCookies) 
                             ?? new DatePeriod(DatePeriodEnum.CURRENT_DAY, 24);

            // A missing key yields 0, which selects the first tab.
            _activeTabIndex = await LocalStorage.GetItemAsync<int>("activeTabIndex");

            DefaultWorkQueueParameters = new WidgetParameters { PrimaryParameter = 1 };
            await base.OnInitializedAsync();
        }

        private async Task OnDatePeriodChanged(DatePeriod selectedPeriod)
        {
            SelectedPeriod = selectedPeriod;
            // The period is stored as its int value, matching how OnInitializedAsync reads it
            // back.
            await LocalStorage.SetItemAsync("monitoringPeriodId", ((int)selectedPeriod.Period)).ConfigureAwait(false);
        }

        private async Task ActiveTabChanged(int tabIndex)
        {
            _activeTabIndex = tabIndex;
            await LocalStorage.SetItemAsync("activeTabIndex", _activeTabIndex);
        }

        // #widget
        private void AddWidget(List<WidgetInstanceItem> list, Guid widgetId)
        {
            list.Add(new WidgetInstanceItem(widgetId));
            // The save is started without being awaited, so the popup is hidden straight away.
            Task.Run(SaveWidgetConfig);
            PopupVisible = false;
        }

        // #widget
        private void OnAddDonutWidget()
        {
            PopupVisible = true;
        }

        // #widget
        private void OnCloneDonutWidget(Guid instanceId)
        {
            // The clone is built from the source widget's WidgetId alone, so the source's
            // Parameters are not copied to it.
            MonitoringWidgets.Add(new WidgetInstanceItem(MonitoringWidgets.Find(w => w.InstanceId == instanceId).WidgetId));
            Task.Run(SaveWidgetConfig);
        }

        // #widget
        private void OnCloseDonutWidget(Guid instanceId)
        {
            RemoveWidget(MonitoringWidgets, instanceId);
        }
        
        private void RemoveWidget(List<WidgetInstanceItem> list, Guid widgetInstanceId)
        {
            var widgetToRemove = list.Find(w => w.InstanceId == widgetInstanceId);
            // An unknown instance id leaves the list unchanged and skips saving.
            if (widgetToRemove == null)
            {
                return;
            }

            list.Remove(widgetToRemove);
            Task.Run(SaveWidgetConfig);
        }

        private async Task OnParameterChanged(ParameterChangedMessage e)
        {
            WidgetInstanceItem item = MonitoringWidgets.Find(w => w.InstanceId == e.WidgetInstanceId);
            item.Parameters = e.Parameters;
            // The whole list is written again, because widget parameters are stored inside the
            // "monitoringWidgets" entry rather than under their own key.
            await LocalStorage.SetItemAsync("monitoringWidgets", MonitoringWidgets);
        }

        private async Task SaveWidgetConfig()
        {
            await LocalStorage.SetItemAsync("monitoringWidgets", MonitoringWidgets);
        }
    }
}
