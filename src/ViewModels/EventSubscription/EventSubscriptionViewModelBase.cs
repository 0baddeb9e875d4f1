/*
 * Abstract generic base for event subscription form models: a required Data object, constrained to
 * EventSubscriptionApiModel, plus option lists for the view that each start empty.
 */
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.EventHandling;
using EVVIVIO.Master.EventHandling.Contracts.Models;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels.EventSubscription
{
    public abstract record EventSubscriptionViewModelBase<TDataModel> : IEventSubscriptionViewModel
        where TDataModel : EventSubscriptionApiModel
    {
        /// <summary>
        /// The required modifier makes each creation of a derived record set Data in its
        /// initializer, unless a constructor is marked SetsRequiredMembers, or compilation fails.
        /// </summary>
        public required TDataModel Data { get; set; }

        /// <summary>
        /// Each list's Display name is an id name rather than the list's own name, and [] makes the
        /// list empty, not null, at construction.
        /// </summary>
        [Display(Name = "AccessGroupId")]
        public List<SelectListItem> AccessGroupsList { get; set; } = [];

        [Display(Name = "EntityTypeId")]
        public List<SelectListItem> EntityTypeList { get; set; } = [];

        [Display(Name = "ObservableEntityId")]
        public List<SelectListItem> ObservableEntityList { get; set; } = [];

        [Display(Name = "ObservableEntityStatus")]
        public List<SelectListItem> ObservableEntityStatusList { get; set; } = [];

        [Display(Name = "HandlerTypeId")]
        public List<SelectListItem> HandlerTypeList { get; set; } = [];

        [Display(Name = "TargetEntityId")]
        public List<SelectListItem> TargetEntityList { get; set; } = [];

        /// <summary>
        /// This list uses AccessGroupSelectListItem rather than SelectListItem.
        /// </summary>
        [Display(Name = "RpaParameterId")]
        public List<AccessGroupSelectListItem> RpaParameterSelectList { get; set; } = [];

        [Display(Name = nameof(TargetEntityParams))]
        public List<WorkDefinitionParamViewModel> TargetEntityParams { get; set; } = [];
    }
}
