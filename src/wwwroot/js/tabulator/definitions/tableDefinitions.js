// How a list's cells show their values (the ListDefinitions of layoutHelpers.js use it for every
// column but the service column): a related item by its name, a list by its items, dates in local
// time, a flag as a check mark.
const tableDefinitions = {
    text(value) {
        if (value === null || value === undefined) {
            return '';
        }
        if (Array.isArray(value)) {
            return value.map(v => tableDefinitions.text(v)).filter(t => t).join(', ');
        }
        if (typeof value === 'object') {
            return 'name' in value
                ? tableDefinitions.text(value.name)
                : Object.values(value).filter(v => typeof v !== 'object').map(v => tableDefinitions.text(v)).join(' ');
        }
        if (typeof value === 'boolean') {
            return value ? '\u2713' : '';
        }
        // The server's times are UTC; one without a zone is read as UTC.
        if (typeof value === 'string' && /^\d{4}-\d\d-\d\dT\d\d:\d\d/.test(value)) {
            return new Date(/(Z|[+-]\d\d:\d\d)$/.test(value) ? value : `${value}Z`).toLocaleString();
        }
        return String(value);
    },

    formatter(cell) {
        const span = document.createElement('span');
        span.textContent = tableDefinitions.text(cell.getValue());
        return span;
    }
};
