// The pieces of a list page: its table (Tabulator) filled from the controller's List action,
// paged and sorted on the server, the filter panel of _TableFilterPanel, the table settings panel,
// and the filter kept in localStorage between visits. The page's inline script wires them together.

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

// GET of a JSON answer of the program's own actions.
function getJson(url) {
    return fetch(url, { headers: { 'X-Requested-With': 'XMLHttpRequest' } }).then(response => {
        if (!response.ok) {
            throw new Error(`${url}: ${response.status}`);
        }
        return response.json();
    });
}

// POST of a form to the program's own actions, with the page's anti-forgery token.
function postForm(url, values) {
    const body = new URLSearchParams(values);
    const token = document.querySelector('input[name="__RequestVerificationToken"]');
    if (token) {
        body.append(token.name, token.value);
    }
    return fetch(url, { method: 'POST', body, headers: { 'X-Requested-With': 'XMLHttpRequest' } }).then(response => {
        if (!response.ok) {
            throw new Error(`${url}: ${response.status}`);
        }
        return response.text().then(text => text ? JSON.parse(text) : null);
    });
}

// The fields of a filter set (FiltersSet.*, FilterSet.* of a stored one) as the actions bind them.
function filterSetFields(prefix, filterSet, listName) {
    const fields = [[`${prefix}.ListName`, listName]];
    if (filterSet?.searchTerm) {
        fields.push([`${prefix}.SearchTerm`, filterSet.searchTerm]);
    }
    (filterSet?.fastFilters ?? []).forEach((f, i) => {
        fields.push([`${prefix}.FastFilters[${i}].ElementType`, f.elementType], [`${prefix}.FastFilters[${i}].Value`, f.value]);
    });
    (filterSet?.customFilters ?? []).forEach((f, i) => {
        fields.push([`${prefix}.CustomFilters[${i}].FieldId`, f.fieldId], [`${prefix}.CustomFilters[${i}].ValueType`, f.valueType],
            [`${prefix}.CustomFilters[${i}].FilterElement`, f.filterElement], [`${prefix}.CustomFilters[${i}].ConditionOperator`, f.conditionOperator ?? 'Equal'],
            [`${prefix}.CustomFilters[${i}].Value`, f.value]);
    });
    return fields;
}

// The Filters actions that give the choices (id and title) of a filter element.
const filterLookups = {
    Agent: 'ListAgent', Agents: 'ListAgent', Robot: 'ListAgent',
    AgentGroupName: 'ListAgentGroup', AgentGroups: 'ListAgentGroup',
    Host: 'ListHost', SortListSelectHostFacadesHost: 'ListHost',
    Task: 'ListWorkDefinition', WorkDefinitions: 'ListWorkDefinition',
    AccessGroup: 'ListAccessGroup', AccessGroups: 'ListAccessGroup', AccessGroupId: 'ListAccessGroup', HistoryAccessGroup: 'ListAccessGroup',
    SortDataListSelectAccessGroup: 'ListAccessGroup', Parameters_Filter_AccessGroups: 'ListAccessGroup',
    Workflows: 'ListWorkflowSchema', WorkflowSchemas: 'ListWorkflowSchema',
    License: 'ListLicenseName', Licenses: 'ListLicenseName', LicenseStatuses: 'ListLicenseStatus', IsFree: 'ListIsFree',
    Project: 'ListProject', Projects: 'ListProject',
    WorkQueue: 'ListWorkQueue', TaskQueue: 'ListWorkQueue',
    Queue: 'ListQueue', SortDataListSelectQueue: 'ListQueue',
    Users: 'ListUser', WorkAuditRecordSelectUser: 'ListUser', Role: 'ListUserRoles', UserGroups: 'ListUserGroups',
    ScheduleDefinition: 'ListScheduleType', WorkflowStartTypes: 'ListWorkflowStartType',
    SortListSelectDependencyVersionsLicense: 'ListDependencyLicense', SortListSelectDependenciesAuthors: 'ListDependencyAuthor',
    SortListSelectDependenciesTags: 'ListDependencyTag', AvailableNugetAuthors: 'ListNugetAuthor', AvailableNugetTags: 'ListNugetTag',
    EventSubscriptionSelectName: 'ListEventSubscription'
};

// The filter of the form that _TableFilterPanel renders for the list: the search box, the list's
// quick filters and custom filter conditions (Filters/ListFilterFields, their choices from the
// Filters lookups) and its stored filter sets (Filters/ListStoredFilters, GetStoredFilterById,
// Update, Delete, ToggleFavoriteStatus). A change sends FilterPanel.events.filterChanged with the
// filter set ({ searchTerm, fastFilters, customFilters, storedFilterId }) that the List action reads.
class FilterPanel {
    static events = { filterChanged: 'filterPanel:filterChanged' };

    constructor(listName, locales) {
        this.listName = listName;
        this.locales = locales ?? {};
        this.words = this.locales.words ?? {};
        // The filter definitions name the list as its controller does.
        this.name = controllerOf(listName);
        this.filterSet = { searchTerm: '', fastFilters: [], customFilters: [] };
        this.lookups = {};
    }

    // A page has one filter panel; the pages name their list in more than one spelling.
    build(filters) {
        this.form = document.querySelector('[data-filter-panel]');
        if (!this.form) {
            return Promise.resolve();
        }
        this.filterSet = { searchTerm: filters?.searchTerm ?? '', fastFilters: filters?.fastFilters ?? [], customFilters: filters?.customFilters ?? [],
            storedFilterId: filters?.storedFilterId };
        this.buildSearch();
        // The CSV export posts the filter set of the table.
        this.form.addEventListener('submit', () => this.writeHiddenFields());
        return getJson(`/Filters/ListFilterFields?listName=${encodeURIComponent(this.name)}`)
            .then(fields => {
                this.fastFields = (fields.fastFilters ?? []).map(e => this.elementName(e));
                this.customFields = (fields.customFilters ?? []).map(f => ({
                    ...f,
                    valueType: this.locales.valueTypes?.[f.valueType] ?? f.valueType,
                    // The first value of the enum stands for "none" in the definitions.
                    element: f.filterElement ? this.elementName(f.filterElement) : f.complexForeignKey ? this.elementName(f.complexForeignKey) : null
                }));
                this.buildFastFilters();
                this.buildConditions();
                return this.loadStoredFilters();
            })
            .catch(e => console.error(e));
    }

    elementName(value) {
        return this.locales.elements?.[value] ?? String(value);
    }

    buildSearch() {
        const search = this.form.querySelector('[data-filter-search]');
        if (!search) {
            return;
        }
        this.search = search;
        search.value = this.filterSet.searchTerm;
        let timer;
        search.addEventListener('input', () => {
            clearTimeout(timer);
            timer = setTimeout(() => this.notify(), 300);
        });
        // Enter searches; the form itself posts only from its export button.
        search.addEventListener('keydown', e => {
            if (e.key === 'Enter') {
                e.preventDefault();
                this.notify();
            }
        });
    }

    // A select of each quick filter with choices; the keyword quick filter is the search box.
    buildFastFilters() {
        this.fastSelects = this.fastFields.filter(e => filterLookups[e]).map(element => {
            const select = this.element('select', { class: 'form-select w-auto', 'data-fast-filter': element });
            select.append(new Option(this.words.all ?? 'All', ''));
            const value = this.filterSet.fastFilters.find(f => f.elementType === element)?.value ?? '';
            this.choices(element).then(items => {
                items.forEach(i => select.append(new Option(i.title, i.id)));
                select.value = value;
            });
            select.addEventListener('change', () => this.notify());
            this.search.after(select);
            return select;
        });
    }

    // The custom filter conditions and the stored filter sets, shown by the filter button.
    buildConditions() {
        const toggle = this.element('button', { type: 'button', class: 'btn btn-outline-secondary text-nowrap', 'data-filter-toggle': '' },
            `<i class="bi bi-funnel"></i> ${this.words.filter ?? 'Filter'}`);
        (this.fastSelects.at(-1) ?? this.search).after(toggle);
        this.area = this.element('div', { class: 'border rounded p-2 mb-2 d-none', 'data-filter-conditions': '' });
        this.form.parentElement.after(this.area);
        toggle.addEventListener('click', () => this.area.classList.toggle('d-none'));

        this.stored = this.element('div', { class: 'd-flex gap-2 mb-2 flex-wrap' });
        this.storedSelect = this.element('select', { class: 'form-select w-auto', 'data-stored-filters': '' });
        this.storedName = this.element('input', { class: 'form-control w-auto', 'data-stored-name': '', placeholder: this.words.filterName ?? 'Name' });
        const save = this.element('button', { type: 'button', class: 'btn btn-outline-primary', 'data-stored-save': '' }, this.words.save ?? 'Save');
        this.favorite = this.element('button', { type: 'button', class: 'btn btn-outline-secondary', 'data-stored-favorite': '', title: this.words.favorite ?? 'Favorite' }, '<i class="bi bi-star"></i>');
        const remove = this.element('button', { type: 'button', class: 'btn btn-outline-danger', 'data-stored-delete': '', title: this.words.delete ?? 'Delete' }, '<i class="bi bi-trash"></i>');
        this.stored.append(this.storedSelect, this.storedName, save, this.favorite, remove);
        this.storedSelect.addEventListener('change', () => this.applyStoredFilter(this.storedSelect.value));
        save.addEventListener('click', () => this.saveStoredFilter());
        this.favorite.addEventListener('click', () => this.toggleFavorite());
        remove.addEventListener('click', () => this.deleteStoredFilter());

        this.rows = this.element('div', { 'data-filter-rows': '' });
        const add = this.element('button', { type: 'button', class: 'btn btn-outline-secondary', 'data-filter-add': '' }, `<i class="bi bi-plus-lg"></i> ${this.words.add ?? 'Add'}`);
        const apply = this.element('button', { type: 'button', class: 'btn btn-primary', 'data-filter-apply': '' }, this.words.apply ?? 'Apply');
        const clear = this.element('button', { type: 'button', class: 'btn btn-outline-secondary', 'data-filter-clear': '' }, this.words.clear ?? 'Clear');
        const buttons = this.element('div', { class: 'd-flex gap-2' });
        buttons.append(add, apply, clear);
        this.area.append(this.stored, this.rows, buttons);
        add.addEventListener('click', () => this.addRow());
        apply.addEventListener('click', () => this.notify());
        clear.addEventListener('click', () => this.show({ searchTerm: '', fastFilters: [], customFilters: [] }, true));
        this.showConditions(this.filterSet.customFilters);
        if (this.filterSet.customFilters.length) {
            this.area.classList.remove('d-none');
        }
    }

    // Done when the choices of the conditions are there.
    showConditions(conditions) {
        this.rows.replaceChildren();
        return Promise.all(conditions.map(c => this.addRow(c)));
    }

    // One condition: the field, its value and a button that removes it.
    addRow(condition) {
        if (!this.customFields.length) {
            return Promise.resolve();
        }
        const row = this.element('div', { class: 'd-flex gap-2 mb-2 align-items-center', 'data-filter-row': '' });
        const field = this.element('select', { class: 'form-select w-auto', 'data-filter-field': '' });
        this.customFields.forEach(f => field.append(new Option(f.title, f.fieldId)));
        field.value = condition?.fieldId ?? this.customFields[0].fieldId;
        const value = this.element('span', { class: 'd-flex gap-2', 'data-filter-value': '' });
        const remove = this.element('button', { type: 'button', class: 'btn btn-outline-secondary', 'data-filter-remove': '' }, '<i class="bi bi-x-lg"></i>');
        row.append(field, value, remove);
        this.rows.append(row);
        const draw = initial => this.drawValue(value, this.customFields.find(f => f.fieldId === field.value), initial);
        field.addEventListener('change', () => draw());
        remove.addEventListener('click', () => row.remove());
        return draw(condition?.value);
    }

    // The value of a field: a choice of its lookup, of its enum or yes/no, a range of dates, or text;
    // done when its choices are there.
    drawValue(container, field, initial) {
        container.replaceChildren();
        container.dataset.kind = 'text';
        const type = field.valueType;
        const lookup = field.element && filterLookups[field.element];
        const enumValues = field.typeName && this.locales.enums?.[field.typeName];
        if (lookup || enumValues || type === 'Boolean' || field.element === 'BooleanValue') {
            const multiple = /^Multi|^MultipleSelect$|List$/.test(type) && !/^List$/.test(type);
            const select = this.element('select', multiple ? { class: 'form-select', multiple: '' } : { class: 'form-select w-auto' });
            container.dataset.kind = 'select';
            container.append(select);
            const values = (initial ?? '').split(',').filter(v => v);
            const choices = lookup ? this.choices(field.element)
                : Promise.resolve(enumValues ? enumValues.map(([id, title]) => ({ id, title }))
                    : [{ id: 'true', title: this.words.yes ?? 'Yes' }, { id: 'false', title: this.words.no ?? 'No' }]);
            // A text field takes the chosen title (the rows hold names), a field of ids (...Id) the id.
            const byTitle = lookup && /^(String|Text|TextArray|TextArrayWithAutoComplete)$/.test(type) && !/Id$/.test(field.fieldId);
            return choices.then(items => {
                items.map(i => [i.title, String(byTitle ? i.title : i.id)])
                    .forEach(([title, id]) => select.append(new Option(title, id, false, values.includes(id))));
            });
        } else if (/^Date/.test(type)) {
            container.dataset.kind = 'dates';
            const [from, to] = (initial ?? '').split(',');
            container.append(
                this.element('input', { type: 'date', class: 'form-control', title: this.words.from ?? 'From', value: (from ?? '').slice(0, 10) }),
                this.element('input', { type: 'date', class: 'form-control', title: this.words.to ?? 'To', value: (to ?? '').slice(0, 10) }));
        } else {
            const number = ['Int', 'Long', 'Number', 'NumberType'].includes(type);
            container.append(this.element('input', { type: number ? 'number' : 'text', class: 'form-control', value: initial ?? '' }));
        }
        return Promise.resolve();
    }

    // The conditions as the List actions read them: several choices, or a date range, in one value.
    readConditions() {
        return [...this.rows.querySelectorAll('[data-filter-row]')].map(row => {
            const field = this.customFields.find(f => f.fieldId === row.querySelector('[data-filter-field]').value);
            const container = row.querySelector('[data-filter-value]');
            let value;
            if (container.dataset.kind === 'select') {
                value = [...container.querySelector('select').selectedOptions].map(o => o.value).join(',');
            } else if (container.dataset.kind === 'dates') {
                const [from, to] = [...container.querySelectorAll('input')].map(i => i.value);
                value = from && to ? `${from},${to}T23:59:59` : from || to;
            } else {
                value = container.querySelector('input').value.trim();
            }
            return { fieldId: field.fieldId, valueType: field.valueType, filterElement: field.filterElement ? field.element : this.locales.elements?.[0],
                conditionOperator: 'Equal', value };
        }).filter(c => c.value);
    }

    read() {
        return {
            searchTerm: this.search?.value ?? '',
            fastFilters: (this.fastSelects ?? []).filter(s => s.value).map(s => ({ elementType: s.dataset.fastFilter, value: s.value })),
            customFilters: this.rows ? this.readConditions() : [],
            storedFilterId: this.storedSelect?.value ? Number(this.storedSelect.value) : undefined
        };
    }

    // Shows a filter set in the panel; with notify the table loads it.
    show(filterSet, notify) {
        if (this.search) {
            this.search.value = filterSet.searchTerm ?? '';
        }
        (this.fastSelects ?? []).forEach(s => {
            s.value = filterSet.fastFilters.find(f => f.elementType === s.dataset.fastFilter)?.value ?? '';
        });
        if (this.storedSelect) {
            this.storedSelect.value = filterSet.storedFilterId ?? '';
            this.showStoredFilter();
        }
        (this.rows ? this.showConditions(filterSet.customFilters) : Promise.resolve()).then(() => {
            if (notify) {
                this.notify();
            }
        });
    }

    notify() {
        this.filterSet = this.read();
        this.writeHiddenFields();
        document.dispatchEvent(new CustomEvent(FilterPanel.events.filterChanged, { detail: this.filterSet }));
    }

    // The filter set in the form, for its CSV export.
    writeHiddenFields() {
        this.form.querySelectorAll('input[data-filter-hidden]').forEach(i => i.remove());
        filterSetFields('FiltersSet', this.read(), this.name)
            .filter(([name]) => name !== 'FiltersSet.SearchTerm')
            .forEach(([name, value]) => this.form.append(this.element('input', { type: 'hidden', name, value, 'data-filter-hidden': '' })));
    }

    choices(element) {
        this.lookups[element] ??= getJson(`/Filters/${filterLookups[element]}?searchTerm=`)
            .then(r => r.items ?? [])
            .catch(e => { console.error(e); return []; });
        return this.lookups[element];
    }

    loadStoredFilters() {
        return getJson(`/Filters/ListStoredFilters?listName=${encodeURIComponent(this.name)}`).then(r => {
            this.storedSets = r.items ?? [];
            const selected = this.filterSet.storedFilterId;
            this.storedSelect.replaceChildren(new Option(this.words.savedFilters ?? 'Saved filters', ''));
            this.storedSets.forEach(s => this.storedSelect.append(new Option(`${s.isFavorite ? '\u2605 ' : ''}${s.name}`, s.id)));
            this.storedSelect.value = this.storedSets.some(s => s.id === selected) ? selected : '';
            this.showStoredFilter();
        });
    }

    showStoredFilter() {
        const set = this.storedSets?.find(s => String(s.id) === this.storedSelect.value);
        this.storedName.value = set?.name ?? '';
        this.favorite.innerHTML = `<i class="bi ${set?.isFavorite ? 'bi-star-fill' : 'bi-star'}"></i>`;
    }

    applyStoredFilter(id) {
        if (!id) {
            this.showStoredFilter();
            return;
        }
        getJson(`/Filters/GetStoredFilterById?id=${id}&listName=${encodeURIComponent(this.name)}`).then(r => {
            const set = r.filterSet;
            this.show({
                searchTerm: set.searchTerm ?? '',
                fastFilters: (set.fastFilters ?? []).map(f => ({ elementType: this.elementName(f.elementType), value: f.value })),
                customFilters: (set.customFilters ?? []).map(f => ({ fieldId: f.fieldId, valueType: this.locales.valueTypes?.[f.valueType] ?? f.valueType,
                    filterElement: this.elementName(f.filterElement), conditionOperator: 'Equal', value: f.value })),
                storedFilterId: set.id
            }, true);
        }).catch(e => console.error(e));
    }

    // Stores the panel's filter set under the name: the chosen set when the name is its own, else a new one.
    saveStoredFilter() {
        const name = this.storedName.value.trim();
        if (!name) {
            this.storedName.focus();
            return;
        }
        const set = this.storedSets?.find(s => String(s.id) === this.storedSelect.value && s.name === name);
        const fields = filterSetFields('FilterSet', this.read(), this.name);
        fields.push(['FilterSet.Id', set?.id ?? 0], ['FilterSet.Name', name], ['FilterSet.IsFavorite', set?.isFavorite ?? false]);
        postForm('/Filters/Update', fields).then(id => {
            this.filterSet.storedFilterId = id;
            return this.loadStoredFilters();
        }).then(() => this.notify()).catch(e => console.error(e));
    }

    toggleFavorite() {
        const set = this.storedSets?.find(s => String(s.id) === this.storedSelect.value);
        if (set) {
            postForm('/Filters/ToggleFavoriteStatus', { Id: set.id, IsFavorite: !set.isFavorite })
                .then(() => this.loadStoredFilters()).catch(e => console.error(e));
        }
    }

    deleteStoredFilter() {
        const id = this.storedSelect.value;
        if (id) {
            postForm('/Filters/Delete', { filterSetId: id }).then(() => {
                this.filterSet.storedFilterId = undefined;
                return this.loadStoredFilters();
            }).then(() => this.notify()).catch(e => console.error(e));
        }
    }

    element(tag, attributes, html) {
        const element = document.createElement(tag);
        Object.entries(attributes ?? {}).forEach(([name, value]) => element.setAttribute(name, value));
        if (html) {
            element.innerHTML = html;
        }
        if (tag === 'input' && attributes?.value !== undefined) {
            element.value = attributes.value;
        }
        return element;
    }
}

// The user's settings of the list's table (TableSettings/List and Update), in the settings panel
// that the TableHeaderSettingsPanel component renders: the columns shown and their order, the
// columns whose quick filter is shown, the sorters, the auto-refresh of the table, the success
// period and the default queues of the work definitions. build() sets the columns' visibility and
// order in the column definitions the table is made from and currentSorters; a change of a
// column's visibility raises columnShown / columnHidden with its field, any other change
// settingsChanged.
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
        this.name = controllerOf(listName);
        this.settings = null;
    }

    build() {
        const query = `listName=${encodeURIComponent(this.name)}`;
        return Promise.all([getJson(`/TableSettings/List?${query}`), getJson(`/TableSettings/TableSpecification?${query}`)])
            .then(([settings, specification]) => {
                this.settings = settings;
                this.specification = specification;
                this.applyColumnSettings(settings.columnSettings ?? []);
                this.buildPanel();
                this.startAutoRefresh();
            })
            .catch(e => console.error(e));
    }

    // The stored visibility and order of the columns, and the stored sorters.
    applyColumnSettings(columnSettings) {
        const placed = columnSettings.filter(s => s.settingType === 'Visible' || s.settingType === 'Hidden');
        placed.forEach(s => {
            const column = this.columnDefinitions.find(c => c.field === s.columnName);
            if (column && !this.specification.columnsHidingDisabled?.includes(column.field)) {
                column.visible = s.settingType === 'Visible';
            }
        });
        const order = field => placed.find(s => s.columnName === field)?.order;
        this.reorder(this.settingColumns().slice().sort((a, b) => (order(a.field) ?? 1e6) - (order(b.field) ?? 1e6)));
        const sorters = columnSettings.filter(s => s.settingType === 'SortAscending' || s.settingType === 'SortDescending')
            .sort((a, b) => a.order - b.order)
            .map(s => ({ field: s.columnName, dir: s.settingType === 'SortDescending' ? 'desc' : 'asc' }));
        this.currentSorters = sorters.length ? sorters : null;
        this.savedSorters = JSON.stringify(sorters);
    }

    // The columns the panel lists: all but the service column of the row links.
    settingColumns() {
        return this.columnDefinitions.filter(c => c.field !== 'serviceField');
    }

    // Puts the listed columns in the given order; the service column keeps its place.
    reorder(columns) {
        let i = 0;
        this.columnDefinitions.forEach((c, index) => {
            if (c.field !== 'serviceField') {
                this.columnDefinitions[index] = columns[i++];
            }
        });
    }

    buildPanel() {
        this.modal = document.getElementById('settingsSetsModal');
        const show = document.getElementById('tableSettingsShowBtn');
        if (!this.modal || !show) {
            return;
        }
        const dialog = () => bootstrap.Modal.getOrCreateInstance(this.modal);
        show.addEventListener('click', () => {
            this.fillPanel();
            dialog().show();
        });
        ['tableSettingsCloseBtn', 'tableSettingsCancelBtn'].forEach(id => document.getElementById(id)?.addEventListener('click', () => dialog().hide()));
        document.getElementById('tableSettingsApplyBtn')?.addEventListener('click', () => {
            if (this.validAutoRefresh()) {
                this.save().then(() => dialog().hide());
            }
        });
        document.getElementById('tableSettingsResetBtn')?.addEventListener('click', () => {
            postForm('/TableSettings/Update', { ListName: this.name }).then(() => this.changed());
        });
        // The widths are not kept: the table is drawn again with the widths of its definitions.
        document.getElementById('tableSettingsResetColumnsWidthBtn')?.addEventListener('click', () => this.changed());
        document.getElementById('tableSettingsAutoRefreshInput')?.addEventListener('input', () => this.validAutoRefresh());
        this.buildAutoRefreshToggle(show);
    }

    // One row a column: its title, whether it is shown, buttons that move it, whether its quick filter is shown.
    fillPanel() {
        const body = document.getElementById('settingsColumns');
        const fastFilters = new Set((this.settings.columnSettings ?? []).filter(s => s.settingType === 'DefaultFastFilter').map(s => s.columnName));
        if (!this.settings.columnSettings?.length) {
            (this.specification.columnsWithDefaultFastFilters ?? []).forEach(f => fastFilters.add(f));
        }
        body.replaceChildren(...this.settingColumns().map(c => {
            const row = document.createElement('tr');
            row.dataset.field = c.field;
            const hiding = this.specification.columnsHidingDisabled?.includes(c.field) ? 'disabled' : '';
            const fast = this.specification.columnsWithFastFilter?.includes(c.field)
                ? `<input type="checkbox" data-column-fast-filter ${fastFilters.has(c.field) ? 'checked' : ''}>` : '';
            row.innerHTML = `<td></td>
                <td class="text-center"><input type="checkbox" data-column-visible ${c.visible !== false ? 'checked' : ''} ${hiding}></td>
                <td class="text-center text-nowrap"><button type="button" class="btn btn-sm btn-link" data-column-up><i class="bi bi-arrow-up"></i></button><button type="button" class="btn btn-sm btn-link" data-column-down><i class="bi bi-arrow-down"></i></button></td>
                <td class="text-center">${fast}</td>`;
            row.firstElementChild.textContent = c.title || c.field;
            row.querySelector('[data-column-up]').addEventListener('click', () => row.previousElementSibling?.before(row));
            row.querySelector('[data-column-down]').addEventListener('click', () => row.nextElementSibling?.after(row));
            return row;
        }));
        document.getElementById('tableSettingsId').value = this.settings.id ?? '';
        const period = document.getElementById('tableSettingsSuccessIndicatorPeriodSelect');
        if (period && this.settings.successPeriod != null) {
            period.value = this.settings.successPeriod;
        }
        const defaultOnly = document.getElementById('tableSettingsShowDefaultOnly');
        if (defaultOnly) {
            defaultOnly.checked = this.getExtendedSetting('showDefaultQueueOnly') === true;
        }
        const refresh = document.getElementById('tableSettingsAutoRefreshInput');
        if (refresh) {
            refresh.value = this.settings.autoRefreshInterval ?? 0;
            this.validAutoRefresh();
        }
    }

    // Whole seconds, none or more.
    validAutoRefresh() {
        const input = document.getElementById('tableSettingsAutoRefreshInput');
        const valid = !input || input.value === '' || /^\d+$/.test(input.value);
        document.getElementById('tableSettingsAutoRefreshValidationError')?.classList.toggle('d-none', valid);
        return valid;
    }

    // Stores the panel's settings; the table shows or hides the columns, or is drawn again.
    save() {
        const rows = [...document.querySelectorAll('#settingsColumns tr')];
        const order = rows.map(r => r.dataset.field);
        const visible = Object.fromEntries(rows.map(r => [r.dataset.field, r.querySelector('[data-column-visible]').checked]));
        const fastFilters = rows.filter(r => r.querySelector('[data-column-fast-filter]')?.checked).map(r => r.dataset.field);
        const refresh = document.getElementById('tableSettingsAutoRefreshInput');
        const period = document.getElementById('tableSettingsSuccessIndicatorPeriodSelect');
        const defaultOnly = document.getElementById('tableSettingsShowDefaultOnly');
        const interval = refresh ? Number(refresh.value || 0) : this.settings.autoRefreshInterval;
        const before = JSON.stringify([this.settingColumns().map(c => c.field), this.storedFastFilters(), this.settings.successPeriod ?? null,
            this.getExtendedSetting('showDefaultQueueOnly') === true, this.settings.autoRefreshInterval]);
        const after = JSON.stringify([order, fastFilters, period ? Number(period.value) : this.settings.successPeriod ?? null,
            defaultOnly ? defaultOnly.checked : this.getExtendedSetting('showDefaultQueueOnly') === true, interval]);

        const shown = [], hidden = [];
        this.settingColumns().forEach(c => {
            if ((c.visible !== false) !== visible[c.field]) {
                (visible[c.field] ? shown : hidden).push(c.field);
                c.visible = visible[c.field];
            }
        });
        this.reorder(order.map(f => this.columnDefinitions.find(c => c.field === f)));
        this.settings.columnSettings = this.columnSettings(fastFilters, JSON.parse(this.savedSorters));
        this.settings.autoRefreshInterval = interval;
        if (period) {
            this.settings.successPeriod = Number(period.value);
        }
        if (defaultOnly) {
            this.settings.extendedSettings = { ...this.settings.extendedSettings, showDefaultQueueOnly: defaultOnly.checked };
        }
        return this.post().then(() => {
            shown.forEach(f => document.dispatchEvent(new CustomEvent(TableSettingsPanel.events.columnShown, { detail: f })));
            hidden.forEach(f => document.dispatchEvent(new CustomEvent(TableSettingsPanel.events.columnHidden, { detail: f })));
            if (before !== after) {
                this.changed();
            }
        });
    }

    storedFastFilters() {
        return (this.settings.columnSettings ?? []).filter(s => s.settingType === 'DefaultFastFilter').map(s => s.columnName);
    }

    // Every column with its visibility at its place, the quick filters, the sorters.
    columnSettings(fastFilters, sorters) {
        return [
            ...this.settingColumns().map((c, i) => ({ settingType: c.visible === false ? 'Hidden' : 'Visible', columnName: c.field, order: i })),
            ...fastFilters.map((f, i) => ({ settingType: 'DefaultFastFilter', columnName: f, order: i })),
            ...sorters.map((s, i) => ({ settingType: s.dir === 'desc' ? 'SortDescending' : 'SortAscending', columnName: s.field, order: i }))
        ];
    }

    post() {
        const s = this.settings;
        const fields = [['ListName', this.name], ['AutoRefreshEnabled', s.autoRefreshEnabled], ['AutoRefreshInterval', s.autoRefreshInterval ?? 0]];
        if (s.successPeriod != null) {
            fields.push(['SuccessPeriod', s.successPeriod]);
        }
        if (s.extendedSettings?.showDefaultQueueOnly != null) {
            fields.push(['ExtendedSettings.ShowDefaultQueueOnly', s.extendedSettings.showDefaultQueueOnly]);
        }
        (s.columnSettings ?? []).forEach((c, i) => fields.push(
            [`ColumnSettings[${i}].SettingType`, c.settingType], [`ColumnSettings[${i}].ColumnName`, c.columnName], [`ColumnSettings[${i}].Order`, c.order]));
        return postForm('/TableSettings/Update', fields).catch(e => console.error(e));
    }

    changed() {
        document.dispatchEvent(new CustomEvent(TableSettingsPanel.events.settingsChanged, { detail: this.name }));
    }

    // A stored extended setting of the list, null when it has none.
    getExtendedSetting(name) {
        return this.settings?.extendedSettings?.[name] ?? null;
    }

    // The button beside the settings that turns the auto-refresh of the table on and off.
    buildAutoRefreshToggle(show) {
        if (!document.getElementById('tableSettingsAutoRefreshInput') || !this.settings.autoRefreshInterval) {
            return;
        }
        const toggle = document.createElement('a');
        toggle.id = 'tableSettingsAutoRefreshToggle';
        toggle.setAttribute('role', 'button');
        const draw = () => {
            toggle.className = `bi bi-arrow-repeat fs-5 ${this.settings.autoRefreshEnabled ? 'text-primary' : 'text-secondary'}`;
        };
        draw();
        toggle.addEventListener('click', () => {
            postForm('/TableSettings/UpdateTimerStatus', { listName: this.name, autoRefreshEnabled: !this.settings.autoRefreshEnabled })
                .then(enabled => {
                    this.settings.autoRefreshEnabled = enabled;
                    draw();
                    this.startAutoRefresh();
                }).catch(e => console.error(e));
        });
        show.before(toggle);
    }

    // Loads the table's current page again every AutoRefreshInterval seconds while the auto-refresh is on.
    startAutoRefresh() {
        clearInterval(this.refreshTimer);
        if (this.settings?.autoRefreshEnabled && this.settings.autoRefreshInterval > 0) {
            this.refreshTimer = setInterval(() => window.tabulator?.setPage(window.tabulator.getPage()), this.settings.autoRefreshInterval * 1000);
        }
    }

    // The table is built: the sorters it is sorted by from now on are kept.
    loaded() {
        this.updateHiddenColumns();
        window.tabulator?.on('dataSorted', sorters => {
            const current = sorters.map(s => ({ field: s.field, dir: s.dir }));
            if (this.settings && JSON.stringify(current) !== this.savedSorters) {
                this.savedSorters = JSON.stringify(current);
                this.currentSorters = current.length ? current : null;
                this.settings.columnSettings = this.columnSettings(this.storedFastFilters(), current);
                this.post();
            }
        });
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
        // The row field the pages are addressed by (the NuGet packages' pages take the package name).
        this.key = options?.key ?? 'id';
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
            .map(a => `<a href="${path}/${a}/${encodeURIComponent(row[this.key])}">${words[`${a.charAt(0).toLowerCase()}${a.slice(1)}Link`] ?? a}</a>`)
            .join(' ');
    }
}

// A data queue's row also opens the queue's items page.
class QueuesListDefinitions extends ListDefinitions {
    links(row) {
        const word = typeof translations !== 'undefined' ? translations.queueItemsLink : 'QueueItems';
        return `<a href="/QueueItems/Index/${encodeURIComponent(row.id)}">${word}</a> ${super.links(row)}`;
    }
}

// A NuGet package's row also opens the package's versions page.
class NugetDependenciesListDefinitions extends ListDefinitions {
    links(row) {
        const word = typeof translations !== 'undefined' ? translations.versionsLink : 'Versions';
        return `<a href="/NugetDependencyVersions?id=${encodeURIComponent(row.name)}">${word}</a> ${super.links(row)}`;
    }
}

// Audit lines are read only: no row links.
class AuditListDefinitions {
    constructor() { return new ListDefinitions('audit', { actions: [] }); }
}

// Wires a list page as the list views do: the filter panel, the table settings panel, the table
// of "#<listName>-table" filled from /<ListName>/List and the filter kept between visits.
function buildListPage(listName, definitions, query) {
    const stateService = new FilterStateService(listName);
    const storedFilterState = stateService.getFilterState();
    const tableSettingsPanel = new TableSettingsPanel(listName, tabulatorColumnDefinitions[listName]);
    const filterPanel = new FilterPanel(listName, typeof filterLocales !== 'undefined' ? filterLocales : {});
    return filterPanel.build(storedFilterState?.filters)
        .then(() => tableSettingsPanel.build())
        .then(() => {
            const layoutConstructor = new TableLayoutConstructor();
            layoutConstructor.availableDefinitions.push(definitions);
            const table = layoutConstructor.create(listName, query ?? '', null, false, PaginationPanel.readFromUrl(), tableSettingsPanel.currentSorters);
            table.filterSet = storedFilterState?.filters;
            document.addEventListener(FilterPanel.events.filterChanged, e => {
                table.filterSet = e.detail;
                table.setPage(1);
                stateService.saveListState(e.detail);
            });
            document.addEventListener(TableSettingsPanel.events.columnShown, e => table.showColumn(e.detail));
            document.addEventListener(TableSettingsPanel.events.columnHidden, e => table.hideColumn(e.detail));
            document.addEventListener(TableSettingsPanel.events.settingsChanged, () => location.reload());
            table.on('tableBuilt', () => tableSettingsPanel.loaded());
            table.on('renderComplete', () => {
                tableSettingsPanel.updateHiddenColumns();
                table.redraw();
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
    filterSetFields('FiltersSet', table.filterSet, listName).forEach(([name, value]) => body.append(name, value));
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
            initialSort: (sorters ?? []).filter(s => (tabulatorColumnDefinitions[listName] ?? []).some(c => c.field === s.field))
                .map(s => ({ column: s.field, dir: s.dir })),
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
