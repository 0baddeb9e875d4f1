// The work item list: a queued item (New) can be cancelled, a running one (InDeploy, InWork) stopped
// or softly stopped, through the controller's CancelWorkItem, StopWorkItem and SoftStopWorkItem; the
// links show only to a user who may edit work items.
const workItemStatuses = { New: 1, InDeploy: 2, InWork: 3 };

class WorkItemListDefinitions {
    constructor(canEdit) {
        const definitions = new ListDefinitions('workItems', { actions: [] });
        const words = typeof translations !== 'undefined' ? translations : {};
        definitions.links = row => {
            if (!canEdit) {
                return '';
            }
            const status = typeof row.workStatus === 'string' ? workItemStatuses[row.workStatus] : row.workStatus;
            const actions = status === workItemStatuses.New
                ? [['CancelWorkItem', words.cancelLink ?? 'Cancel']]
                : status === workItemStatuses.InDeploy || status === workItemStatuses.InWork
                    ? [['StopWorkItem', words.stopLink ?? 'Stop'], ['SoftStopWorkItem', words.softStopLink ?? 'Soft stop']]
                    : [];
            return actions.map(([action, word]) =>
                `<a href="#" data-work-item-action="${action}" onclick="postWorkItemAction('${action}', ${Number(row.id)}); return false;">${word}</a>`).join(' ');
        };
        return definitions;
    }
}

// Posts the row's action with the page's antiforgery token, tells its answer and shows the page again.
function postWorkItemAction(action, id) {
    const body = new URLSearchParams({ id });
    const token = document.querySelector('input[name="__RequestVerificationToken"]');
    if (token) {
        body.append(token.name, token.value);
    }
    return fetch(`/WorkItems/${action}`, { method: 'POST', body, headers: { 'X-Requested-With': 'XMLHttpRequest' } })
        .then(async response => {
            const text = await response.text();
            if (text) {
                alert(text);
            }
            reloadListPage();
        });
}
