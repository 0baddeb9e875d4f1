// The mail account list: its rows link to their Edit and Delete pages and check the account's
// servers (CheckEmailConnectivityById, shown in the list's #checkConnectivityModal; the list page
// hands the button to htmx on each render).
class MailAccountListDefinitions {
    constructor() {
        const definitions = new ListDefinitions('mailAccounts');
        const links = definitions.links.bind(definitions);
        definitions.links = row => `${links(row)} <button type="button" class="check-connectivity-btn" title="${translations.checkConnection}"
            hx-post="/MailAccounts/CheckEmailConnectivityById?mailAccountId=${encodeURIComponent(row.id)}" hx-target="#checkConnectivityModal"
            hx-on::after-request="showCheckConnectivityModal()"><i class="bi bi-plug"></i></button>`;
        return definitions;
    }
}
