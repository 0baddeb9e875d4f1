// The scheduler list: its rows link to their Edit and Delete pages, and its IsActive column is a
// switch (schedulerService.js).
class SchedulerListDefinitions {
    constructor() {
        const definitions = new ListDefinitions('schedulers');
        const columns = definitions.columns.bind(definitions);
        definitions.columns = list => columns(list)
            .map(c => c.field === 'isActive' ? { ...c, formatter: cell => SchedulerService.activeSwitch(cell) } : c);
        return definitions;
    }
}
