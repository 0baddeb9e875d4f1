// Work, queue and agent events of the work definition list: the list shows its page again.
const WorkStatusUpdater = {
    updateWorkDefinitionStatus(workItemId, workDefinitionId, status, statusTime, workSuccess) {
        reloadListPage();
    },

    updateWorkQueueStatus(workDefinitionId, newCount, processingCount) {
        reloadListPage();
    }
};

function UpdateWorkDefinitionAgentStatus(agentId, agentIsConnected) {
    reloadListPage();
}

function UpdateWorkDefinitionAgentAction(agentId, agentAction) {
    reloadListPage();
}
