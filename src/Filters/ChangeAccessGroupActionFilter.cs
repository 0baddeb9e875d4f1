/*
 * Runs after an MVC action whose name contains Create and that returns a view. If the view model
 * offers an access group choice and has none set, it fills in the id stored in the
 * GlobalFilterForAccessGroup cookie. Only the executed hook does work; the executing hook is
 * empty.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using EVVIVIO.Master.Common.ViewModels.Abstractions;

namespace Master.Filters
{
    public class ChangeAccessGroupActionFilter : IActionFilter
    {
        public void OnActionExecuting(ActionExecutingContext context)
        {

        }

        public void OnActionExecuted(ActionExecutedContext context)
        {
            var viewResult = context.Result as ViewResult;
            var actionDescriptor = context.ActionDescriptor as ControllerActionDescriptor;
            // ActionName.Contains is case-sensitive, so CreateUser matches and createUser does
            // not.
            if (viewResult == null || actionDescriptor == null || !actionDescriptor.ActionName.Contains("Create"))
                return;
            if (viewResult.Model is IHasAccessGroupChoice groupSelectionModel)
            {
                // An id the action already chose is kept; the cookie only fills an empty one, and
                // non-numeric or non-positive cookie values are ignored.
                if (!groupSelectionModel.AccessGroupId.HasValue)
                {
                    var filterFromCookie = context.HttpContext.Request.Cookies["GlobalFilterForAccessGroup"];
                    if (long.TryParse(filterFromCookie, out var cookieAccessGroupId) && cookieAccessGroupId > 0)
                    {
                        groupSelectionModel.AccessGroupId = cookieAccessGroupId;
                    }
                }
            }
        }
    }
}
