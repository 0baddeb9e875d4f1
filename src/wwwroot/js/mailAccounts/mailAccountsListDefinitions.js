// The mail account list: its rows link to their Edit and Delete pages.
class MailAccountListDefinitions {
    constructor() { return new ListDefinitions('mailAccounts'); }
}
