// Functions the screens and the Blazor pages call by name.

// The workflow designer reports its unsaved changes; the browser warns before leaving the page
// while there are some, unless the page's own dialog is handling the navigation (modalRedirect false).
window.updateState = (hasChanges, modalRedirect) => {
    window.hasChanges = hasChanges;
    window.modalRedirect = modalRedirect;
};

window.addEventListener('beforeunload', event => {
    if (window.hasChanges && window.modalRedirect) {
        event.preventDefault();
        event.returnValue = '';
    }
});

window.setDocumentTitle = title => {
    document.title = title;
};

// "Back" of an edit screen: the page the user came from on this site, otherwise the list of the
// controller.
function redirectToSourceUrl(controller) {
    const from = document.referrer ? new URL(document.referrer) : null;
    const cameFromList = from && from.origin === location.origin && from.pathname !== location.pathname;
    location.href = cameFromList ? from.href : '/' + controller;
}

// A select of many choices, by its id, as a Select2 list (the page loads Select2).
function applyMultipleSelect(id) {
    $('#' + id).select2({ width: '100%', closeOnSelect: false });
}

// The forms' regex check (jquery validation unobtrusive) with the u flag, so that a pattern's Unicode
// classes (\p{C}) mean in the browser what they mean on the server. Set once the page's validation
// scripts are loaded.
$(() => $.validator?.addMethod('regex', function (value, element, params) {
    const match = new RegExp(params, 'u').exec(value);
    return this.optional(element) || (match !== null && match.index === 0 && match[0].length === value.length);
}));
