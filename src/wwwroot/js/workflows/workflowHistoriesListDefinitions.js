// The workflow run list: a row links to the logs of its run.
class WorkflowHistoriesListDefinitions {
    constructor() {
        const definitions = new ListDefinitions('workflowHistories', { actions: [] });
        definitions.links = row => {
            const words = typeof translations !== 'undefined' ? translations : {};
            return `<a href="/WorkflowLogs?workflowInstanceId=${encodeURIComponent(row.id)}">${words.logsLink ?? 'Logs'}</a>`;
        };
        return definitions;
    }
}
