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

    // A page has one filter panel; the pages name their list in more than one spelling.
    build(filters) {
        const search = document.querySelector('[data-filter-panel] [data-filter-search]');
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

    // The user's extended table settings are not kept: every list starts from its defaults.
    getExtendedSetting(name) {
        return null;
    }

    loaded() {
        this.updateHiddenColumns();
    }

    updateHiddenColumns() {
        // Only columns still shown: hiding redraws the table, and the pages call this on each redraw.
        this.columnDefinitions
            .filter(c => !c.visible && window.tabulator?.getColumn(c.field)?.isVisible())
            .forEach(c => window.tabulator.hideColumn(c.field));
    }
}

// A list's columns; the service column links to the row's pages (options.actions, by default
// Edit and Delete), the other columns show their values through tableDefinitions.js.
class ListDefinitions {
    constructor(listName, options) {
        this.listName = listName;
        this.actions = options?.actions ?? ['Edit', 'Delete'];
    }

    columns(definitions) {
        return definitions.map(d => {
            const column = {
                title: d.title, field: d.field, visible: d.visible,
                minWidth: d.minWidth, width: d.width, maxWidth: d.maxWidth, widthGrow: d.widthGrow
            };
            if (d.field === 'serviceField') {
                column.title = '';
                column.headerSort = false;
                column.formatter = cell => this.links(cell.getRow().getData());
            } else if (typeof tableDefinitions !== 'undefined') {
                column.formatter = tableDefinitions.formatter;
            }
            return column;
        });
    }

    links(row) {
        const words = typeof translations !== 'undefined' ? translations : {};
        const path = `/${controllerOf(this.listName)}`;
        return this.actions
            .map(a => `<a href="${path}/${a}/${encodeURIComponent(row.id)}">${words[`${a.charAt(0).toLowerCase()}${a.slice(1)}Link`] ?? a}</a>`)
            .join(' ');
    }
}

// Audit lines are read only: no row links.
class AuditListDefinitions {
    constructor() { return new ListDefinitions('audit', { actions: [] }); }
}

// Wires a list page: the filter panel, the table of "#<listName>-table" filled from
// /<ListName>/List and the filter kept between visits.
function buildListPage(listName, definitions, query) {
    const stateService = new FilterStateService(listName);
    const storedFilterState = stateService.getFilterState();
    const filterPanel = new FilterPanel(listName, typeof filterLocales !== 'undefined' ? filterLocales : {});
    return filterPanel.build(storedFilterState?.filters).then(() => {
        const layoutConstructor = new TableLayoutConstructor();
        layoutConstructor.availableDefinitions.push(definitions);
        const table = layoutConstructor.create(listName, query ?? '', null, false, PaginationPanel.readFromUrl(), null);
        table.filterSet = storedFilterState?.filters;
        document.addEventListener(FilterPanel.events.filterChanged, e => {
            table.filterSet = e.detail;
            table.setPage(1);
            stateService.saveListState(e.detail);
        });
        window.tabulator = table;
        return table;
    });
}

// Loads the table's current page again (once for a burst of calls), as the hub's events ask.
let listReloadTimer;
function reloadListPage() {
    clearTimeout(listReloadTimer);
    listReloadTimer = setTimeout(() => window.tabulator?.setPage(window.tabulator.getPage()), 500);
}

// POSTs the page, its size, the sorters and the filter set (table.filterSet) to the List action
// in the form its request model binds (Page, Size, Sorters[i].Field/Dir, FiltersSet.*).
function postListRequest(url, params, table, listName) {
    const body = new URLSearchParams({ Page: params.page ?? 1, Size: params.size ?? 20 });
    const sorters = params.sort?.length ? params.sort : (table.sorters ?? []);
    sorters.forEach((s, i) => {
        body.append(`Sorters[${i}].Field`, s.field);
        body.append(`Sorters[${i}].Dir`, s.dir === 'desc' ? 'Descending' : 'Ascending');
    });
    // The filter set always goes, with the list's name, so that the List action binds one.
    body.append('FiltersSet.ListName', listName);
    if (table.filterSet?.searchTerm) {
        body.append('FiltersSet.SearchTerm', table.filterSet.searchTerm);
    }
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
        // Tabulator reads { data, last_page }; some List actions answer { items, total } or { data, total }.
        .then(result => ({
            ...result,
            data: result.data ?? result.items ?? [],
            last_page: result.last_page ?? Math.max(1, Math.ceil((result.total ?? 0) / (params.size || 1)))
        }));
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
            ajaxRequestFunc: (url, config, params) => postListRequest(url, params, table, listName)
        });
        table.sorters = sorters ?? [];
        // The pages redraw the table on "renderComplete", which a redraw fires again at once:
        // a redraw asked for while one runs is dropped.
        const redraw = table.redraw.bind(table);
        let redrawing = false;
        table.redraw = force => {
            if (!redrawing) {
                redrawing = true;
                try { redraw(force); } finally { redrawing = false; }
            }
        };
        return table;
    }
}
