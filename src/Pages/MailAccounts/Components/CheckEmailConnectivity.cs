/*
 * Parameters for a component showing a mail connectivity check: error messages, one result string
 * per mail protocol, whether a check has run, and whether it renders in a modal.
 */
using EVVIVIO.Master.Common.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions;
using Master.Shared;

namespace Master.Pages.MailAccounts.Components
{
    public partial class CheckEmailConnectivity
    {
        [Inject]
        IStringLocalizer<SharedResource> Localizer { get; set; } = null!;

        [Parameter]
        public List<string> Errors { get; set; } = new();
        /// <summary>
        /// Keyed by protocol, so each protocol holds at most one result.
        /// </summary>
        [Parameter]
        public Dictionary<MailProtocols, string> Results { get; set; } = new();
        [Parameter]
        public bool IsChecked { get; set; }
        [Parameter]
        public bool IsModal { get; set; }
    }
}
