// The work definition list: its rows link to their Details, Edit and Delete pages.
class WorkDefinitionListDefinitions {
    constructor() { return new ListDefinitions('workDefinitions', { actions: ['Details', 'Edit', 'Delete'] }); }
}
