// The work definition list: its rows link to their Details, Edit and Delete pages and start, stop or
// softly stop their work through the controller's StartWork, StopWork and SoftStopWork (permission
// TasksStart on the definition's access group; a refusal shows the page's noRightsStartTask).
class WorkDefinitionListDefinitions {
    constructor() {
        const definitions = new ListDefinitions('workDefinitions', { actions: ['Details', 'Edit', 'Delete'] });
        const links = definitions.links.bind(definitions);
        const words = typeof translations !== 'undefined' ? translations : {};
        const actions = [['StartWork', words.taskStart ?? 'Start'], ['StopWork', words.taskStop ?? 'Stop'], ['SoftStopWork', words.taskSoftStop ?? 'Soft stop']];
        definitions.links = row => [links(row), ...actions.map(([action, word]) =>
            `<a href="#" data-work-action="${action}" onclick="postWorkDefinitionAction('${action}', ${Number(row.id)}); return false;">${word}</a>`)].join(' ');
        return definitions;
    }
}

// Posts the row's action with the page's antiforgery token, tells its answer and shows the page again.
function postWorkDefinitionAction(action, id) {
    const words = typeof translations !== 'undefined' ? translations : {};
    const body = new URLSearchParams({ id });
    const token = document.querySelector('input[name="__RequestVerificationToken"]');
    if (token) {
        body.append(token.name, token.value);
    }
    return fetch(`/WorkDefinitions/${action}`, { method: 'POST', body, headers: { 'X-Requested-With': 'XMLHttpRequest' } })
        .then(async response => {
            const text = await response.text();
            if (response.status === 401 || response.status === 403) {
                alert(words.noRightsStartTask ?? 'Forbidden');
            } else if (!response.ok) {
                alert(text || response.statusText);
            } else {
                const message = text.startsWith('{') ? JSON.parse(text).showWorkItemStartStatus : text;
                if (message) {
                    alert(message);
                }
            }
            reloadListPage();
        });
}
