/*
 * Holds a data entry's fields for a delete view, plus two maps from long ids to text for dependent
 * works and processes, and it carries no key validation.
 */
using EVVIVIO.Master.Common.Models.Enums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels.Data
{
    public class DataViewModelDelete
    {
        public long Id { get; set; }

        [Display(Name = "Data_Key")]
        public string Key { get; set; }

        [Display(Name = nameof(Description))]
        public string Description { get; set; }

        [Display(Name = "Data_Type")]
        public EVVIVIO.Master.Common.Models.Enums.DataType Type { get; set; }
        [Display(Name = "Data_Value")]
        public string Value { get; set; }

        /// <summary>
        /// Unlike the map in DataQueueViewModelDelete, both of these start null until assigned.
        /// </summary>
        public Dictionary<long, string> DependentWorks { get; set; }
        public Dictionary<long, string> DependentProcesses { get; set; }
    }
}
