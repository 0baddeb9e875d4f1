/*
 * Form model for a robot license: a name, group choices and the uploaded license file as raw
 * bytes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Models.InputModels
{
    public class RobotLicenseInputModel
    {
        [Display(Name = "Name")]
        public string Name { get; set; }

        [Display(Name = "Groups")]
        public List<SelectListItem> GroupsList { get; set; }

        public List<string> SelectedGroups { get; set; }

        [Display(Name = "LicenseFile")]
        public byte[] LicenseFile { get; set; }
    }
}
