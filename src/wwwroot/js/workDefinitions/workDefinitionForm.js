// The work definition form: a change of one of its select lists raises "htmx-select-updated", on
// which the list's fieldset posts the form to the controller and is drawn again (a project's
// versions, the queue's fields, the access group's choices).
document.addEventListener('change', e => {
    if (e.target.matches('.htmx-select, .htmx-select-multiple')) {
        e.target.dispatchEvent(new CustomEvent('htmx-select-updated', { bubbles: true }));
    }
});
