/*
 * Loads an employee card by its associated user id for editing and saves the edited card back
 * through the card service, mapping between service and view models with AutoMapper. Both actions
 * require the EmployeeCardEdit permission.
 */
using AutoMapper;
using Master.UserAuth.Permissions;
using Master.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Controllers
{
    [Authorize]
    public class EmployeeCardController : Controller
    {
        private readonly IEmployeeCardService _employeeCardService;
        private readonly IMapper _mapper;

        public EmployeeCardController(IEmployeeCardService employeeCardService, IMapper mapper)
        {
            _employeeCardService = employeeCardService;
            _mapper = mapper;
        }

        [PermissionAuthorize(PermissionEnum.EmployeeCardEdit)]
        public async Task <IActionResult> Edit(string id)
        {
            // The id is the associated user's id, not an id of the card itself.
            var employeeCard = await _employeeCardService.FindEmployeeCardByAssociatedUserIdAsync(id);

            var model = _mapper.Map<EmployeeCardViewModelEdit>(employeeCard);
            return View(model);
        }

        /// <summary>
        /// Saving needs the EmployeeCardEdit permission, as does opening the page.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.EmployeeCardEdit)]
        [HttpPost]
        public async Task Edit(string id, EmployeeCardViewModelEdit employeeCard)
        {
           // The same id goes to the service with the mapped edit model.
           await _employeeCardService.UpdateEmployeeCardAsync(id ,_mapper.Map<EVVIVIO.Master.BusinessLogic.Abstractions.Models.EmployeeCards.EmployeeCardModelEdit>(employeeCard));
           // The action returns no result, so the redirect is written straight onto the response
           // as a 302 to "/admin".
           Response.Redirect("/admin");
        }
    }
}
