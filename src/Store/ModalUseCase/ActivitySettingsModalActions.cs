/*
 * Action that opens the activity settings modal for the given editable activity.
 */
using Master.Pages.Workflows.Components.Modal;

namespace Master.Store.ModalUseCase
{
    public class ActivitySettingsModalActions
    {
        public record ShowModalAction(
            WorkflowModal.ActivityModel EditableActivity);
    }
}
