// The scheduler list: its rows link to their Edit and Delete pages.
class SchedulerListDefinitions {
    constructor() { return new ListDefinitions('schedulers'); }
}
