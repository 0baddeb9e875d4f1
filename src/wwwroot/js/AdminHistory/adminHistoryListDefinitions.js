// The admin history list: its lines are read only, so its rows have no links.
class AdminHistoryListDefinitions {
    constructor() { return new ListDefinitions('adminHistory', { actions: [] }); }
}
