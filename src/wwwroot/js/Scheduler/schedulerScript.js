// The scheduler form: its radio buttons choose whether the schedule starts a work definition (Task)
// or a workflow (Process). The choice fills the one select with that kind's items (the view's lists,
// {Id, Title} or {Id, Name}) and names it after the field it posts.
function radioButtonChanged(divId, radioName, labelId, selectId, items, labels) {
    const isTask = document.querySelector(`input[name="${radioName}"]:checked`)?.value !== 'process';
    const select = document.getElementById(selectId);
    select.name = isTask ? 'WorkDefinitionId' : 'WorkflowSchemaId';
    document.getElementById(labelId).textContent = isTask ? labels.Task : labels.Process;
    $(select).empty();
    (items ?? []).forEach(i => select.add(new Option(i.Title ?? i.Name ?? i.Text, i.Id ?? i.Value)));
    $(select).trigger('change');
}
