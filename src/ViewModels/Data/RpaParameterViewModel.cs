/*
 * Form model for an Rpa parameter with key, type, value, access group and per-agent values. The
 * create variant adds nothing, and the edit variant adds an id and dependent work data.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels.Data
{
    public class RpaParameterViewModel : IHasAccessGroupChoice
    {
        /// <summary>
        /// Key needs at least one non-whitespace character and at most 100 characters.
        /// </summary>
        [MaxLength(100)]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Data_Key_RequiredErrorMessage")]
        [Display(Name = "Data_Key")]
        public string Key { get; set; }

        [Display(Name = nameof(Description))]
        public string Description { get; set; }

        [Display(Name = "Data_Type")]
        public EVVIVIO.Master.Common.Models.Enums.DataType Type { get; set; }

        [Display(Name = "Data_Value")]
        public string Value { get; set; }

        /// <summary>
        /// BindNever keeps posted values out of this list, so after a failed post it is empty
        /// unless the action refills it before redisplay.
        /// </summary>
        [Display(Name = nameof(AccessGroupId))]
        [BindNever]
        public List<SelectListItem> AccessGroupsList { get; set; } = new();
        [Display(Name = "AccessGroup")]
        public long? AccessGroupId { get; set; }

        /// <summary>
        /// The same rule holds here, so the agent options must be refilled on every redisplay.
        /// </summary>
        [BindNever]
        public List<SelectListItem> AgentList { get; set; } = new();
        /// <summary>
        /// Unlike AgentList, this list is bound from the form, and it starts empty rather than
        /// null.
        /// </summary>
        public List<RpaParameterAgentViewModel> AgentParameterList { get; set; } = new();

        public string AuthLogin { get; set; }
        public string AuthPassword { get; set; }
    }

    public sealed class RpaParameterViewModelCreate : RpaParameterViewModel
    { }

    public sealed class RpaParameterViewModelEdit : RpaParameterViewModel
    {
        public long Id { get; set; }
        public List<DependentWorkDefinitionInputViewModel> DependentWorksData { get; set; } =
            new List<DependentWorkDefinitionInputViewModel>();
    }
}
