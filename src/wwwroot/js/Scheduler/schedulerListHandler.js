// The scheduler list shows its page again when a scheduler changes (a run sets its next time).
document.addEventListener('DOMContentLoaded', () => {
    new DataEventsHubHandler().onSchedulerUpdate(() => reloadListPage()).start();
});
