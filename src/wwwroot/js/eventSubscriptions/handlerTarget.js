// Event subscription Create and Edit: an Http or Procedure handler reads its target from its
// parameters (Url and Method; Procedure), so it has no action entity to choose and is saved with
// action entity 0, as the V2 API saves it. Its action entity list gets that one entry, chosen.
htmx.onLoad(() => {
    const handlerType = document.querySelector('[name="Data.HandlerType"]:checked')?.value;
    const target = document.getElementById('Data.ActionEntityId');
    if (target && (handlerType === 'Http' || handlerType === 'Procedure') && target.options.length === 1) {
        target.add(new Option('-', '0', true, true));
    }
});
