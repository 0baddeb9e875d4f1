// The pieces of a list page: its table (Tabulator) filled from the controller's List action,
// paged and sorted on the server, the search box of _TableFilterPanel, and the filter kept in
// localStorage between visits. The page's inline script wires them together.

function parseBool(value) {
    return String(value).toLowerCase() === 'true';
}

function controllerOf(listName) {
    return listName.charAt(0).toUpperCase() + listName.slice(1);
}

class FilterStateService {
    constructor(listName) {
        this.key = `listState:${listName}`;
    }

    getFilterState() {
        const stored = localStorage.getItem(this.key);
        return stored ? JSON.parse(stored) : null;
    }

    saveListState(filters, sorters) {
        localStorage.setItem(this.key, JSON.stringify({ filters, sorters }));
    }
}

// The search box of the form that _TableFilterPanel renders for the list; a change sends
// FilterPanel.events.filterChanged with the filter set ({ searchTerm }).
class FilterPanel {
    static events = { filterChanged: 'filterPanel:filterChanged' };

    constructor(listName, locales) {
        this.listName = listName;
        this.locales = locales;
    }

    build(filters) {
        const search = document.querySelector(`[data-filter-panel="${this.listName}"] [data-filter-search]`);
        if (search) {
            search.value = filters?.searchTerm ?? '';
            let timer;
            search.addEventListener('input', () => {
                clearTimeout(timer);
                timer = setTimeout(() => this.notify(search.value), 300);
            });
            // Enter searches; the form itself posts only from its export button.
            search.addEventListener('keydown', e => {
                if (e.key === 'Enter') {
                    e.preventDefault();
                    this.notify(search.value);
                }
            });
        }
        return Promise.resolve();
    }

    notify(searchTerm) {
        document.dispatchEvent(new CustomEvent(FilterPanel.events.filterChanged, { detail: { searchTerm } }));
    }
}

// The columns the server describes (tabulatorColumnDefinitions); the server's default order
// applies until a column header is clicked.
class TableSettingsPanel {
    static events = {
        columnShown: 'tableSettings:columnShown',
        columnHidden: 'tableSettings:columnHidden',
        settingsChanged: 'tableSettings:settingsChanged'
    };

    constructor(listName, columnDefinitions) {
        this.listName = listName;
        this.columnDefinitions = columnDefinitions ?? [];
        this.currentSorters = null;
    }

    build() {
        return Promise.resolve();
    }

    loaded() {
        this.updateHiddenColumns();
    }

    updateHiddenColumns() {
        this.columnDefinitions.filter(c => !c.visible).forEach(c => window.tabulator?.hideColumn(c.field));
    }
}

// A list's columns; the service column links to the row's Edit and Delete pages.
class ListDefinitions {
    constructor(listName) {
        this.listName = listName;
    }

    columns(definitions) {
        return definitions.map(d => {
            const column = {
                title: d.title, field: d.field, visible: d.visible,
                minWidth: d.minWidth, width: d.width, maxWidth: d.maxWidth, widthGrow: d.widthGrow
            };
            if (d.field === 'serviceField') {
                column.headerSort = false;
                column.formatter = cell => this.links(cell.getRow().getData());
            }
            return column;
        });
    }

    links(row) {
        const words = typeof translations !== 'undefined' ? translations : {};
        const path = `/${controllerOf(this.listName)}`;
        return `<a href="${path}/Edit/${row.id}">${words.editLink ?? 'Edit'}</a> `
            + `<a href="${path}/Delete/${row.id}">${words.deleteLink ?? 'Delete'}</a>`;
    }
}

class SchedulerListDefinitions extends ListDefinitions { constructor() { super('schedulers'); } }
class MailAccountListDefinitions extends ListDefinitions { constructor() { super('mailAccounts'); } }
// Admin history and audit lines are read only: no Edit or Delete links.
class AdminHistoryListDefinitions extends ListDefinitions { constructor() { super('adminHistory'); } links() { return ''; } }
class AuditListDefinitions extends ListDefinitions { constructor() { super('audit'); } links() { return ''; } }
class WorkDefinitionListDefinitions extends ListDefinitions { constructor() { super('workDefinitions'); } }
class WorkflowHistoriesListDefinitions extends ListDefinitions { constructor() { super('workflowHistories'); } }

// POSTs the page, its size, the sorters and the filter set (table.filterSet) to the List action
// in the form its request model binds (Page, Size, Sorters[i].Field/Dir, FiltersSet.*).
function postListRequest(url, params, table) {
    const body = new URLSearchParams({ Page: params.page ?? 1, Size: params.size ?? 20 });
    const sorters = params.sort?.length ? params.sort : (table.sorters ?? []);
    sorters.forEach((s, i) => {
        body.append(`Sorters[${i}].Field`, s.field);
        body.append(`Sorters[${i}].Dir`, s.dir === 'desc' ? 'Descending' : 'Ascending');
    });
    // Always sent: the List actions read the filter set they are posted.
    body.append('FiltersSet.SearchTerm', table.filterSet?.searchTerm ?? '');
    const token = document.querySelector('input[name="__RequestVerificationToken"]');
    if (token) {
        body.append(token.name, token.value);
    }
    return fetch(url, { method: 'POST', body, headers: { 'X-Requested-With': 'XMLHttpRequest' } })
        .then(response => {
            if (!response.ok) {
                throw new Error(`${url}: ${response.status}`);
            }
            return response.json();
        })
        // Some lists answer { items, total } or leave out last_page.
        .then(json => ({ ...json, data: json.data ?? json.items ?? [], last_page: json.last_page ?? Math.ceil((json.total ?? 0) / (params.size ?? 20)) }));
}

class TableLayoutConstructor {
    constructor() {
        this.availableDefinitions = [];
    }

    // The table of the element "#<listName>-table"; its rows come from /<ListName>/List<query>.
    // The third and fourth arguments are not used here.
    create(listName, query, _a, _b, paginationConfig, sorters) {
        const definitions = this.availableDefinitions.find(d => d.listName === listName) ?? new ListDefinitions(listName);
        const table = new Tabulator(`#${listName}-table`, {
            layout: 'fitColumns',
            columns: definitions.columns(tabulatorColumnDefinitions[listName] ?? []),
            pagination: true,
            paginationMode: 'remote',
            paginationSize: paginationConfig?.size ?? 20,
            paginationInitialPage: paginationConfig?.page ?? 1,
            paginationSizeSelector: [10, 20, 50, 100],
            sortMode: 'remote',
            ajaxURL: `/${controllerOf(listName)}/List${query ?? ''}`,
            ajaxRequestFunc: (url, config, params) => postListRequest(url, params, table)
        });
        table.sorters = sorters ?? [];
        return table;
    }
}
