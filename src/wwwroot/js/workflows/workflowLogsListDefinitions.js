// The workflow log list: its lines are read only, so its rows have no links.
class WorkflowLogsListDefinitions {
    constructor() { return new ListDefinitions('workflowLogs', { actions: [] }); }
}
