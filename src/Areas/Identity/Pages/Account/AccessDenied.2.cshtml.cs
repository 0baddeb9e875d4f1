/*
 * Serves the access-denied page through a GET handler that does nothing.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Master.Areas.Identity.Pages.Account
{
    public class AccessDeniedModel : PageModel
    {
        public void OnGet()
        {

        }
    }
}
