// A workflow run changed: the run list shows its page again.
const WorkflowStatusUpdater = {
    updateProcessHistoryStatus(historyId, status, statusTime) {
        reloadListPage();
    }
};
