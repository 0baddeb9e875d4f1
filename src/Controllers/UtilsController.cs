/*
 * Records activity for the signed-in user: the POST action resolves the identity name to a stored
 * user and updates that user's last action time. Since the class route "[controller]" is joined
 * with the action template, the endpoint path is Utils/Utils/user-activity.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace Master.Controllers
{
	[Authorize]
	[Route("[controller]")]
	public class UtilsController : ControllerBase
	{
		private readonly IUserActivityService _userActiveService;
		private readonly IUserReadService _userReadService;
		public UtilsController(IUserActivityService activeUserService, IUserReadService userReadService)
		{
			_userActiveService = activeUserService;
			
			_userReadService = userReadService;
		
		}
		[HttpPost("[controller]/user-activity")]
		public async Task<IActionResult> UpdateUserActivity()
		{
			var user = HttpContext.User;
			// A missing identity or name gives 403 Forbidden, as there is no name to look up.
			if (user.Identity == null)
			{
				return Forbid();
			}
			var name = user.Identity.Name;
			if (name == null)
			{
				return Forbid();
			}

			var entity = await _userReadService.FindByNameAsync(name);
			// A name with no matching user still returns 200 OK, and no update is made.
			if (entity != null)
			{
				await _userActiveService.UpdateUserLastActionAsync(entity.Id);
			}
			return Ok();
		}
	}
}
