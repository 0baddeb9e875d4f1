/*
 * Record of one data entry: id, key, description, type and value, where two instances with equal
 * property values compare equal.
 */
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
namespace Master.ViewModels.Data
{
    public record DataViewModel2
    {
        /// <summary>
        /// Browsable(false) hides Id only from tools that read that attribute, and model binding
        /// still fills it.
        /// </summary>
        [Browsable(false)]
        public long Id { get; set; }
        /// <summary>
        /// A null, empty or whitespace-only key fails validation with this error message.
        /// </summary>
        [Required(AllowEmptyStrings =false, ErrorMessage = "Data_Key_RequiredErrorMessage")]
        [Display(Name = "Data_Key")]
        public string Key { get; set; }

        [Display(Name = nameof(Description))]
        public string Description { get; set; }

        [Display(Name = "Data_Type")]
        public EVVIVIO.Master.Common.Models.Enums.DataType Type { get; set; }
        [Display(Name = "Data_Value")]
        public string Value { get; set; }
    }
}
