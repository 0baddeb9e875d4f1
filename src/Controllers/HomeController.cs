/*
 * Redirects the site root to the monitoring page, serves the privacy and error views, and sets the
 * UI culture. Both language actions write the same culture cookie for one year. The signed-in
 * variant also saves the choice as a PreferredLanguage claim, and the login variant returns to the
 * login page. Error logs the handled exception and replies with JSON or a view carrying a request
 * id.
 */
using Master.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using System.Diagnostics;
using System.Security.Claims;

namespace Master.Controllers
{
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;
        private readonly IUserReadService   _userReadService;
        private readonly IClaimService _claimService;

        public HomeController(ILogger<HomeController> logger, IUserReadService userReadService, IClaimService claimService)
        {
            _logger = logger;
            _userReadService = userReadService;
            _claimService = claimService;
        }

        public IActionResult Index()
        {
            var monitoringUrl = "/monitoring";
            return Redirect(monitoringUrl);
        }

        public IActionResult Privacy()
        {
            return View();
        }

        [Authorize]
        [HttpPost]
        public async Task<IActionResult> SetLanguage(string culture, string returnUrl)
        {
            // Strict SameSite keeps the cookie off cross-site requests, and IsEssential lets it be
            // written even when the cookie policy requires consent.
            Response.Cookies.Append(
                CookieRequestCultureProvider.DefaultCookieName,
                CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture)),
                new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1), IsEssential = true, SameSite = SameSiteMode.Strict }
            );

            var user = await _userReadService.GetUserAsync(User);

            // When no user is resolved from the principal, only the cookie changes.
            if (user != null)
            {
                await _claimService.UpdateClaimAsync(user.Id, "PreferredLanguage", culture);
            }

            // LocalRedirect throws for a non-local returnUrl instead of redirecting off-site.
            return LocalRedirect(returnUrl);
        }

        [HttpPost]
        public IActionResult LogintSetLanguage(string culture)
        {
            var url = Url.Content("~/Identity/Account/Login");
            Response.Cookies.Append(
                CookieRequestCultureProvider.DefaultCookieName,
                CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture)),
                new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1), IsEssential = true, SameSite = SameSiteMode.Strict }
            );
            return LocalRedirect(url);
        }

        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            var exceptionFeature = HttpContext.Features.Get<IExceptionHandlerPathFeature>();
            // The feature is present only when this action runs as the re-executed exception
            // handler.
            if (exceptionFeature != null)
            {
                _logger.LogError("{0}:{1}", exceptionFeature.Path, (object?)exceptionFeature.Error);
            }

            var requestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier;

            // The comparison is exact, so an Accept header such as "application/json, text/plain"
            // gets the HTML view.
            if (Request.Headers.Accept == "application/json")
            {
                return Json(new { Error = new { RequestId = requestId } });
            }
            return View(new ErrorViewModel { RequestId = requestId });
        }
    }
}
