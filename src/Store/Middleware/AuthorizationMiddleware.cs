/*
 * Fluxor middleware that gates selected workflow actions by the current user's rights. Each action
 * is mapped to a required permission, an optional workflow id and a localizer message key, and
 * unmapped actions pass straight through. A mapped action is blocked when the user lacks the
 * permission. It is also blocked when a non-admin acts on a workflow whose access group is not
 * among the user's groups for that permission. A blocked action is dropped, and a modal dialog
 * showing the localized message is dispatched instead.
 */
using Fluxor;
using Master.Shared;
using Master.Store.WorkflowCanvasUseCase;
using Master.Store.WorkflowFormUseCase;
using Master.Store.WorkflowGridUseCase;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Workflows.Services.Contracts;

namespace Master.Store.Middleware
{
    public class AuthorizationMiddleware : Fluxor.Middleware
    {
        private readonly IWorkflowSchemaService _workflowSchemaService;
        private readonly IMasterUser _masterUser;
        private readonly IDispatcher _dispatcher;
        private readonly IStringLocalizer<SharedResource> _localizer;

        public AuthorizationMiddleware(
            IWorkflowSchemaService workflowSchemaService,
            IMasterUser masterUser,
            IDispatcher dispatcher,
            IStringLocalizer<SharedResource> localizer)
        {
            _workflowSchemaService = workflowSchemaService;
            _masterUser = masterUser;
            _dispatcher = dispatcher;
            _localizer = localizer;
        }

        public override bool MayDispatchAction(object action)
        {
            var (permission, workflowId, messageKey) = DeconstructAction(action);

            if (permission is null)
                return true;

            // MayDispatchAction is synchronous, so the async checks run on the thread pool and the
            // caller blocks until each finishes.
            var hasPermission = Task.Run(async () =>
                await _masterUser.HasPermissionAsync(permission.Value)).GetAwaiter().GetResult();
            var hasGroupAccess = Task.Run(async () =>
            {
                if (_masterUser.IsAdmin)
                    return true;

                // Actions without a workflow id, such as creation, skip the group check.
                if (workflowId is null)
                    return true;

                var userAccessGroupIds = await _masterUser.GetAccessGroupIdsAsync(permission.Value);
                var entity = await _workflowSchemaService.GetByIdAsync(workflowId.Value);

                // A workflow with no access group is open to anyone holding the permission. For
                // example, a workflow in group 5 passes only if 5 is among the user's group ids.
                return !entity.AccessGroupId.HasValue ||
                       userAccessGroupIds.Contains(entity.AccessGroupId.Value);
            }).GetAwaiter().GetResult();

            if (!hasPermission || !hasGroupAccess)
            {
                _dispatcher.Dispatch(new WorkflowCanvasActions.ShowModalDialogAction(
                    _localizer[messageKey]));
                return false;
            }

            return true;
        }

        private static (PermissionEnum? permission, long? workflowId, string messageKey) DeconstructAction(
            object action)
        {
            // The fallback returns a null permission, which makes MayDispatchAction allow every
            // unlisted action.
            return action switch
            {
                WorkflowGridActions.StopWorkflowAction stopAction =>
                    (PermissionEnum.DesignerWorkflowExecute, stopAction.Id, "NoRightsToExecuteWorkflowMessage"),

                WorkflowFormActions.RunWorkflowByIdAction runAction =>
                    (PermissionEnum.DesignerWorkflowExecute, runAction.Id, "NoRightsToExecuteWorkflowMessage"),

                WorkflowCanvasActions.UpdateWorkflowAction updateAction =>
                    (PermissionEnum.DesignerWorkflowUpdate, updateAction.Model.Id, "SaveWorkflowNoRightsMessage"),

                WorkflowCanvasActions.CreateWorkflowAction =>
                    (PermissionEnum.DesignerWorkflowCreate, null, "SaveWorkflowNoRightsMessage"),

                _ => (null, null, string.Empty)
            };
        }
    }
}
