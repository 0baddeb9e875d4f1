// The page and page size a list opens with, from the address (?page=2&size=50).
class PaginationPanel {
    static readFromUrl() {
        const query = new URLSearchParams(window.location.search);
        const page = parseInt(query.get('page'), 10);
        const size = parseInt(query.get('size'), 10);
        return { page: page > 0 ? page : 1, size: size > 0 ? size : 20 };
    }
}

// Loaded as a module: the list pages reach it as a global.
window.PaginationPanel = PaginationPanel;
