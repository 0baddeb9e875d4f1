// The items page of one data queue (Views/QueueItems/Index.cshtml with _QueueDashboard and _Table):
// the table of the queue's items from QueueItems/List, the statistics cells that narrow it to their
// items, the period of the statistics, the item dialog (GetQueueItem) and the CSV export of the
// filtered items. The page sets currentQueueId, statusNames, priorityNames and errorTypeNames, and
// _Table sets queueItemsTable.

const queueId = window.currentQueueId;
const words = window.queueItemsTable.translations;
const cancelableStatuses = ['New', 'Ready', 'Draft', 'Postponed'];
const cloneableStatuses = ['Processed', 'Failed', 'Canceled', 'TimedOut', 'Retried'];

// The statistics cells and the items each counts (status, and the error type where it tells them apart).
const dashboardFilters = {
    currentValuesNew: { Status: 'New' },
    currentValuesProcessing: { Status: 'Processing' },
    periodValuesProcessed: { Status: 'Processed' },
    periodValuesBusinessErrors: { Status: 'Failed', ErrorType: 'Business' },
    periodValuesTechnicalErrors: { Status: 'Failed,Retried' },
    periodValuesTimedOut: { Status: 'TimedOut' },
    periodValuesCanceled: { Status: 'Canceled' }
};

const nameOf = (names, value) => value === null || value === undefined ? '' : (names[value] ?? String(value));
const escape = text => String(text ?? '').replace(/[&<>"']/g, c => `&#${c.charCodeAt(0)};`);

// The List action's address: the queue, and the custom filters of the chosen statistics cell.
function listUrl(filter) {
    const query = new URLSearchParams({ dataQueueId: queueId });
    Object.entries(filter ?? {}).forEach(([field, value], i) => {
        query.append(`FiltersSet.CustomFilters[${i}].FieldId`, field);
        query.append(`FiltersSet.CustomFilters[${i}].Value`, value);
    });
    return `?${query}`;
}

function rowLinks(row) {
    const status = nameOf(statusNames, row.status);
    const links = [`<a href="#" data-item-details="${row.id}">${escape(words.detailsLink)}</a>`];
    if (status === 'Draft') {
        links.push(`<a href="/QueueItems/Edit/${row.id}">${escape(words.editLink)}</a>`);
    }
    if (!window.queueItemsTable.isDisabledCancelButton && cancelableStatuses.includes(status)) {
        links.push(`<a href="/QueueItems/CancelItem?queueItemId=${row.id}">${escape(words.cancelLink)}</a>`);
    }
    if (!window.queueItemsTable.isDisabledCloneButton && cloneableStatuses.includes(status)) {
        links.push(`<a href="/QueueItems/CloneItem?queueItemId=${row.id}">${escape(words.cloneLink)}</a>`);
    }
    return links.join(' ');
}

function queueItemsDefinitions() {
    const definitions = new ListDefinitions('queueItems', { actions: [] });
    const names = { status: statusNames, priority: priorityNames, errorType: errorTypeNames };
    const columns = definitions.columns.bind(definitions);
    definitions.links = rowLinks;
    definitions.columns = list => columns(list).map(column => names[column.field]
        ? { ...column, formatter: cell => escape(nameOf(names[column.field], cell.getValue())) }
        : column);
    return definitions;
}

// A JSON text as a table: an object by its keys, a list of objects by their keys, a list of lists by rows.
function fillTable(element, json) {
    let value;
    try {
        value = json ? JSON.parse(json) : null;
    } catch {
        value = json;
    }
    const cells = (items, tag) => items.map(v => `<${tag}>${escape(typeof v === 'object' && v !== null ? JSON.stringify(v) : v)}</${tag}>`).join('');
    let html = '';
    let count = 0;
    if (Array.isArray(value)) {
        count = value.length;
        if (value.length && value.every(r => r && typeof r === 'object' && !Array.isArray(r))) {
            const keys = [...new Set(value.flatMap(Object.keys))];
            html = `<tr>${cells(keys, 'th')}</tr>` + value.map(r => `<tr>${cells(keys.map(k => r[k]), 'td')}</tr>`).join('');
        } else {
            html = value.map(r => `<tr>${cells(Array.isArray(r) ? r : [r], 'td')}</tr>`).join('');
        }
    } else if (value && typeof value === 'object') {
        const entries = Object.entries(value);
        count = entries.length;
        html = entries.map(([k, v]) => `<tr>${cells([k, v], 'td')}</tr>`).join('');
    } else if (value !== null && value !== undefined && value !== '') {
        count = 1;
        html = `<tr>${cells([value], 'td')}</tr>`;
    }
    element.innerHTML = html;
    return count;
}

const localTime = value => value ? tableDefinitions.text(value) : '';

async function showItem(id) {
    const response = await fetch(`/QueueItems/GetQueueItem?id=${encodeURIComponent(id)}`, { headers: { 'X-Requested-With': 'XMLHttpRequest' } });
    if (!response.ok) {
        return;
    }
    const item = await response.json();
    const set = (suffix, text) => document.getElementById(`valueModal${suffix}`).textContent = text ?? '';
    set('Data', item.data);
    set('Id', item.id);
    set('Status', nameOf(statusNames, item.status));
    set('Priority', nameOf(priorityNames, item.priority));
    set('Reference', item.reference);
    set('CurrentRetryNumber', item.currentRetryNumber);
    set('DeadlineDate', localTime(item.deadlineDate));
    set('PostponeDate', localTime(item.postponeDate));
    set('CreationTime', localTime(item.creationTime));
    set('ProcessEndTime', localTime(item.processEndTime));
    set('Comment', item.comment);
    set('ErrorType', nameOf(errorTypeNames, item.errorType));
    set('ErrorMessage', item.errorComment);
    set('InputDataCount', fillTable(document.getElementById('inputDataTable'), item.inputData));
    set('TableCount', fillTable(document.getElementById('tableTable'), item.table));
    set('OutputDataCount', fillTable(document.getElementById('outputDataTable'), item.outputData));
    const files = item.attachmentFiles ?? [];
    set('AttachmentFilesCount', files.length);
    document.getElementById('attachmentFilesTable').innerHTML = files.map(f =>
        `<tr><td>${escape(f.nameWithExtension)}</td><td>${escape(f.size)}</td><td><a href="/QueueItems/DownloadAttachmentFile?queueItemId=${item.id}&attachmentFileId=${f.id}">${escape(words.download)}</a></td></tr>`).join('');
    bootstrap.Modal.getOrCreateInstance(document.getElementById('valueModal')).show();
}

// The CSV export (the filter panel's button and the page's own) exports the items of this queue.
function wireExport() {
    const form = document.querySelector('[data-filter-panel]');
    if (!form) {
        return;
    }
    const queue = document.createElement('input');
    queue.type = 'hidden';
    queue.name = 'dataQueueId';
    queue.value = queueId;
    form.appendChild(queue);
    document.getElementById('csvExportBtn')?.addEventListener('click', () => form.requestSubmit());
}

// The period of the statistics is the "period-list" quick filter of the FilterSet cookie that the
// Index action reads.
function wirePeriod() {
    document.getElementById('queueItemsPeriod')?.addEventListener('change', e => {
        const filterSet = { ControllerName: 'QueueItems', FilterSetFastItems: [{ Name: 'period-list', Value: e.target.value }] };
        document.cookie = `FilterSet=${encodeURIComponent(JSON.stringify(filterSet))}; path=/; samesite=lax`;
        window.location.reload();
    });
}

function start() {
    wireExport();
    wirePeriod();
    buildListPage('queueItems', queueItemsDefinitions(), listUrl()).then(table => {
        table.on('cellClick', (e, cell) => {
            const link = e.target.closest('[data-item-details]');
            if (link) {
                e.preventDefault();
                showItem(link.dataset.itemDetails);
            }
        });
        let chosen = null;
        Object.entries(dashboardFilters).forEach(([id, filter]) => {
            const element = document.getElementById(id);
            element?.addEventListener('click', () => {
                // A second click on the chosen cell shows every item again.
                chosen = chosen === id ? null : id;
                document.querySelectorAll('.queue-details-table-cell-content-clickable')
                    .forEach(c => c.classList.toggle('active', c.id === chosen));
                table.setData(`/QueueItems/List${listUrl(chosen ? filter : null)}`);
            });
        });
    });
}

if (document.readyState === 'complete') {
    start();
} else {
    window.addEventListener('load', start);
}
