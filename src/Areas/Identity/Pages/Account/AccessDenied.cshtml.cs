/*
 * Backs the access-denied page; its GET handler only renders the page.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Master.Areas.Identity.Pages.Account;

public class AccessDeniedModel : PageModel
{
    public void OnGet()
    {
    }
}
