/*
 * Backs a form linking user groups to an access group: UserGroups supplies the selectable options,
 * and SelectedUserGroups receives the chosen ids as longs when the form is posted.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.ViewModels
{
    public class GroupUserGroupViewModel
    {
        public long GroupId { get; set; }

        [Display(Name = "AccessGroup")]
        public string Name { get; set; } = null!;

        public IEnumerable<SelectListItem> UserGroups { get; set; } = null!;

        [Display(Name = "UserGroup")]
        public List<long> SelectedUserGroups { get; set; } = null!;
    }
}
